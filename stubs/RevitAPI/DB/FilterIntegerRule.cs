// Stand-in for the Revit API (Autodesk.Revit.DB.FilterIntegerRule): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilterIntegerRule : FilterNumericValueRule
  {
    public FilterIntegerRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, int ruleValue) : base(valueProvider, evaluator) { RuleValue = ruleValue; }
    public int RuleValue { get; set; }
    public override bool ElementPasses(Element element)
    {
      Parameter p = ValueProvider.GetParameter(element);
      return p != null && p.StorageType == StorageType.Integer && Evaluator.Evaluate(p.AsInteger(), RuleValue, 0.0);
    }
  }
}
