// Stand-in for the Revit API (Autodesk.Revit.DB.ViewType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined,
        FloorPlan,
        CeilingPlan,
        Elevation,
        ThreeD,
        DrawingSheet,
        Section,
        EngineeringPlan,
    }
}
