// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AreaLoad): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>An area load element: forces over a planar loop.</summary>
    public class AreaLoad : LoadBase
    {
    }
}
