// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalCurveType): not Revit's code, written from the add-ins' calls.

namespace Autodesk.Revit.DB.Structure
{
  public enum AnalyticalCurveType
  {
    BaseCurve,
    ActiveCurves,
    RigidLinkHead,
    RigidLinkTail,
    ApproximatedCurves,
    RawCurves
  }
}
