// Stand-in for the Revit API (Autodesk.Revit.DB.FilterStringRuleEvaluator): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public abstract class FilterStringRuleEvaluator
  {
    internal bool Evaluate(string value, string ruleValue, bool caseSensitive)
    {
      StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
      return Evaluate(value, ruleValue, comparison);
    }

    internal abstract bool Evaluate(string value, string ruleValue, StringComparison comparison);
  }
}
