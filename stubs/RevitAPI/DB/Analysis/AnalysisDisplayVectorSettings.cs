// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayVectorSettings): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Analysis
{
  public class AnalysisDisplayVectorSettings
  {
    public AnalysisDisplayStyleVectorArrowheadScale ArrowheadScale { get; set; }
    public bool Rounding { get; set; }
  }
}
