// Stand-in for the Revit API (Autodesk.Revit.DB.SpacingRule): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>How the grid lines of a divided surface or path are spaced.</summary>
  public class SpacingRule
  {
    public int Number { get; set; } = 10;
    public double Distance { get; set; }
    public double GridlinesRotation { get; set; }
    public SpacingRuleLayout Layout { get; set; } = SpacingRuleLayout.FixedNumber;
    public void SetLayoutFixedNumber(int number, SpacingRuleJustification justification, double gridlinesRotation, double offset) { Number = number; GridlinesRotation = gridlinesRotation; Layout = SpacingRuleLayout.FixedNumber; }
    public void SetLayoutNone() => Layout = SpacingRuleLayout.None;
    public void SetLayoutMaximumSpacing(double distance, SpacingRuleJustification justification, double gridlinesRotation, double offset) { Distance = distance; GridlinesRotation = gridlinesRotation; Layout = SpacingRuleLayout.MaximumSpacing; }
  }
}
