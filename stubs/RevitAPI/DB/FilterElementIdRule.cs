// Stand-in for the Revit API (Autodesk.Revit.DB.FilterElementIdRule): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilterElementIdRule : FilterNumericValueRule
  {
    public FilterElementIdRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue) : base(valueProvider, evaluator) { RuleValue = ruleValue; }
    public ElementId RuleValue { get; set; }
    public override bool ElementPasses(Element element)
    {
      // The element's own id is a parameter of every element.
      if (ValueProvider.Parameter.IntegerValue == (int)BuiltInParameter.ID_PARAM)
        return Evaluator.Evaluate(element.Id.IntegerValue, RuleValue.IntegerValue, 0.0);
      Parameter p = ValueProvider.GetParameter(element);
      return p != null && p.StorageType == StorageType.ElementId && Evaluator.Evaluate(p.AsElementId().IntegerValue, RuleValue.IntegerValue, 0.0);
    }
  }
}
