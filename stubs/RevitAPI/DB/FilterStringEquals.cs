// Stand-in for the Revit API (Autodesk.Revit.DB.FilterStringEquals): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilterStringEquals : FilterStringRuleEvaluator
  {
    internal override bool Evaluate(string value, string ruleValue, StringComparison comparison) => string.Equals(value, ruleValue, comparison);
  }
}
