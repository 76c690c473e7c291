// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayStyleMarkerTextLabelType): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Analysis
{
  public enum AnalysisDisplayStyleMarkerTextLabelType
  {
    ShowNone,
    ShowAll,
    ShowOnlyMinMax
  }
}
