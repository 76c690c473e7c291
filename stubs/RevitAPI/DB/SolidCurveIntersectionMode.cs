// Stand-in for the Revit API (Autodesk.Revit.DB.SolidCurveIntersectionMode): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum SolidCurveIntersectionMode
    {
        CurveSegmentsInside,
        CurveSegmentsOutside,
    }
}
