// Stand-in for the Revit API (Autodesk.Revit.DB.ReferencePoint): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A reference point element: a position.</summary>
    public class ReferencePoint : Element
    {
    }
}
