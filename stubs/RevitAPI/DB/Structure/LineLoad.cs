// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LineLoad): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A line load element: forces and moments along a line.</summary>
    public class LineLoad : LoadBase
    {
    }
}
