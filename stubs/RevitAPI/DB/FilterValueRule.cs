// Stand-in for the Revit API (Autodesk.Revit.DB.FilterValueRule): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Compares a parameter value of the element with a fixed value.</summary>
  public abstract class FilterValueRule : FilterRule
  {
    protected FilterValueRule(ParameterValueProvider valueProvider) { ValueProvider = valueProvider; }
    internal ParameterValueProvider ValueProvider { get; }
    public override ElementId GetRuleParameter() => ValueProvider?.Parameter ?? ElementId.InvalidElementId;
  }
}
