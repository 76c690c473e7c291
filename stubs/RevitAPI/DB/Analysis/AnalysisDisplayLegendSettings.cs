// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayLegendSettings): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Analysis
{
  public class AnalysisDisplayLegendSettings
  {
    public int NumberOfSteps { get; set; } = 10;
    public double Rounding { get; set; }
    public bool ShowDataDescription { get; set; }
    public bool ShowLegend { get; set; } = true;
    public bool ShowUnits { get; set; }
    public ElementId TextTypeId { get; set; } = ElementId.InvalidElementId;
  }
}
