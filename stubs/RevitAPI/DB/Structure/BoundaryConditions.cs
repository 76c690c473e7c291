// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.BoundaryConditions): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A support (boundary condition) element of the analytical model.</summary>
    public class BoundaryConditions : Element
    {
    }
}
