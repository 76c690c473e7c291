// Stand-in for the Revit API (Autodesk.Revit.DB.FilterNumericRuleEvaluator): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public abstract class FilterNumericRuleEvaluator
  {
    /// <summary>Compares the element's value with the rule's value, within epsilon.</summary>
    internal abstract bool Evaluate(double value, double ruleValue, double epsilon);
  }
}
