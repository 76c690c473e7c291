// Stand-in for the Revit API (Autodesk.Revit.DB.FilterStringGreater): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class FilterStringGreater : FilterStringRuleEvaluator
  {
    internal override bool Evaluate(string value, string ruleValue, StringComparison comparison) => string.Compare(value, ruleValue, comparison) > 0;
  }
}
