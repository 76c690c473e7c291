// Stand-in for the Revit API (Autodesk.Revit.DB.ElementParameterFilter): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Passes the elements whose parameters meet all rules.</summary>
  public class ElementParameterFilter : ElementSlowFilter
  {
    private readonly List<FilterRule> m_rules;
    public ElementParameterFilter(FilterRule rule) : this(new List<FilterRule> { rule }, false) { }
    public ElementParameterFilter(FilterRule rule, bool inverted) : this(new List<FilterRule> { rule }, inverted) { }
    public ElementParameterFilter(IList<FilterRule> rules) : this(rules, false) { }
    public ElementParameterFilter(IList<FilterRule> rules, bool inverted) : base(inverted) { m_rules = rules.ToList(); }
    public IList<FilterRule> GetRules() => m_rules.ToList();
    internal override bool Passes(Element element) => m_rules.All(r => r.ElementPasses(element));
  }
}
