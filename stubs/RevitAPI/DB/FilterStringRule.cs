// Stand-in for the Revit API (Autodesk.Revit.DB.FilterStringRule): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilterStringRule : FilterValueRule
  {
    public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString) : this(valueProvider, evaluator, ruleString, true) { }
    public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString, bool caseSensitive) : base(valueProvider) { Evaluator = evaluator; RuleString = ruleString; CaseSensitive = caseSensitive; }
    internal FilterStringRuleEvaluator Evaluator { get; }
    public string RuleString { get; set; }
    public bool CaseSensitive { get; }
    public override bool ElementPasses(Element element)
    {
      Parameter p = ValueProvider.GetParameter(element);
      string value = p == null ? null : (p.StorageType == StorageType.String ? p.AsString() : p.AsValueString());
      return value != null && Evaluator.Evaluate(value, RuleString, CaseSensitive);
    }
  }
}
