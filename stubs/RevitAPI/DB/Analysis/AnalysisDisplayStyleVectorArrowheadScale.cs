// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayStyleVectorArrowheadScale): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Analysis
{
  public enum AnalysisDisplayStyleVectorArrowheadScale
  {
    NoScaling,
    Length,
    Magnitude,
    Largest
  }
}
