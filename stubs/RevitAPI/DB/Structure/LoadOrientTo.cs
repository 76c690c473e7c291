// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadOrientTo): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public enum LoadOrientTo
    {
        Project,
        WorkPlane,
        HostLocalCoordinateSystem
    }
}
