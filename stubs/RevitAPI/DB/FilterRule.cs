// Stand-in for the Revit API (Autodesk.Revit.DB.FilterRule): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public abstract class FilterRule
  {
    public abstract bool ElementPasses(Element element);

    /// <summary>The parameter the rule tests, or InvalidElementId for a rule on no parameter.</summary>
    public virtual ElementId GetRuleParameter() => ElementId.InvalidElementId;
  }
}
