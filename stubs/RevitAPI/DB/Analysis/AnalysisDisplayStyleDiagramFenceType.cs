// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayStyleDiagramFenceType): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Analysis
{
  public enum AnalysisDisplayStyleDiagramFenceType
  {
    None,
    Solid,
    Hatched
  }
}
