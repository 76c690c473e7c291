// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayStyleDiagramTextLabelType): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Analysis
{
  public enum AnalysisDisplayStyleDiagramTextLabelType
  {
    ShowNone,
    ShowAll,
    ShowOnlyMinMax
  }
}
