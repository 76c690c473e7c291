// Stand-in for the Revit API (Autodesk.Revit.DB.FilterInverseRule): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilterInverseRule : FilterRule
  {
    private readonly FilterRule m_rule;
    public FilterInverseRule(FilterRule innerRule) { m_rule = innerRule; }
    public override bool ElementPasses(Element element) => !m_rule.ElementPasses(element);
  }
}
