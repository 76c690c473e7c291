// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadComponent): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>One factored member (load case or combination) of a load combination.</summary>
    public class LoadComponent
    {
    }
}
