// Stand-in for the Revit API (Autodesk.Revit.DB.Analysis.SpatialFieldPrimitiveHideMode): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Analysis
{
  public enum SpatialFieldPrimitiveHideMode
  {
    Default,
    HideAll
  }
}
