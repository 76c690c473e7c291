// Stand-in for the Revit API (Autodesk.Revit.DB.FilterNumericGreater): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilterNumericGreater : FilterNumericRuleEvaluator
  {
    internal override bool Evaluate(double value, double ruleValue, double epsilon) => value - ruleValue > epsilon;
  }
}
