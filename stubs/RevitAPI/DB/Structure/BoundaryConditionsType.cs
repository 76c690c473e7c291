// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.BoundaryConditionsType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    public enum BoundaryConditionsType
    {
        Point,
        Line,
        Area
    }
}
