// Stand-in for the Revit API (Autodesk.Revit.DB.Grid): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A grid line element: its name and curve.</summary>
    public class Grid : Element
    {
        public Curve Curve { get; set; }
    }
}
