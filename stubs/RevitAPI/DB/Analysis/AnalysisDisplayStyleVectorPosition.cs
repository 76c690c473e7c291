// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.AnalysisDisplayStyleVectorPosition): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Analysis
{
  public enum AnalysisDisplayStyleVectorPosition
  {
    FromDataPoint,
    ToDataPoint,
    DataPointAsMiddle
  }
}
