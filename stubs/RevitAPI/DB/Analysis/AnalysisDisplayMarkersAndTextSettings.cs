// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayMarkersAndTextSettings): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Analysis
{
  public class AnalysisDisplayMarkersAndTextSettings
  {
    public double MarkerSize { get; set; }
    public double Rounding { get; set; }
  }
}
