// Stand-in for the Revit API (Autodesk.Revit.DB.PlanViewPlane): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>The planes of a plan view's range.</summary>
    public enum PlanViewPlane { TopClipPlane, CutPlane, BottomClipPlane, UnderlayBottom, ViewDepthPlane }
}
