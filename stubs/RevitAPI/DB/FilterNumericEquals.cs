// Stand-in for the Revit API (Autodesk.Revit.DB.FilterNumericEquals): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilterNumericEquals : FilterNumericRuleEvaluator
  {
    internal override bool Evaluate(double value, double ruleValue, double epsilon) => Math.Abs(value - ruleValue) <= epsilon;
  }
}
