// Stand-in for the Revit API (Autodesk.Revit.DB.FilterNumericValueRule): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public abstract class FilterNumericValueRule : FilterValueRule
  {
    protected FilterNumericValueRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator) : base(valueProvider) { Evaluator = evaluator; }
    internal FilterNumericRuleEvaluator Evaluator { get; }
  }
}
