// Stand-in for the Revit API (Autodesk.Revit.DB.SolidCurveIntersectionOptions): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public class SolidCurveIntersectionOptions
    {
        public SolidCurveIntersectionMode ResultType { get; set; } = SolidCurveIntersectionMode.CurveSegmentsInside;
    }
}
