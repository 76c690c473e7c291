// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadBase): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Base of the structural load elements: host, load case and nature.</summary>
    public abstract class LoadBase : Element
    {
    }
}
