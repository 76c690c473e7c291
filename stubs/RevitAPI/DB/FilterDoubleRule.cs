// Stand-in for the Revit API (Autodesk.Revit.DB.FilterDoubleRule): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilterDoubleRule : FilterNumericValueRule
  {
    public FilterDoubleRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, double ruleValue, double epsilon) : base(valueProvider, evaluator) { RuleValue = ruleValue; Epsilon = epsilon; }
    public double RuleValue { get; set; }
    public double Epsilon { get; set; }
    public override bool ElementPasses(Element element)
    {
      Parameter p = ValueProvider.GetParameter(element);
      return p != null && p.StorageType == StorageType.Double && Evaluator.Evaluate(p.AsDouble(), RuleValue, Epsilon);
    }
  }
}
