// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AreaLoadType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>The type of an area load.</summary>
    public class AreaLoadType : ElementType
    {
    }
}
