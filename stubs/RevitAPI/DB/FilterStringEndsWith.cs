// Stand-in for the Revit API (Autodesk.Revit.DB.FilterStringEndsWith): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilterStringEndsWith : FilterStringRuleEvaluator
  {
    internal override bool Evaluate(string value, string ruleValue, StringComparison comparison) => value.EndsWith(ruleValue, comparison);
  }
}
