// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisResultSchema): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Analysis
{
  /// <summary>Names, units and display style of one result of a SpatialFieldManager.</summary>
  public class AnalysisResultSchema
  {
    public AnalysisResultSchema(string name, string description) { Name = name; Description = description; }
    public string Name { get; set; }
    public string Description { get; set; }
    public double Scale { get; set; } = 1.0;
    public bool IsVisible { get; set; } = true;
    public ElementId AnalysisDisplayStyleId { get; set; } = ElementId.InvalidElementId;
    public IList<string> UnitNames { get; private set; } = new List<string>();
    public IList<double> UnitMultipliers { get; private set; } = new List<double>();

    public void SetUnits(IList<string> names, IList<double> multipliers)
    {
      if (names.Count != multipliers.Count)
        throw new Autodesk.Revit.Exceptions.ArgumentException("Each unit needs a multiplier.");
      UnitNames = names.ToList();
      UnitMultipliers = multipliers.ToList();
    }
  }
}
