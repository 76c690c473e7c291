// Stand-in for the Revit API (Autodesk.Revit.DB.Leader): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A leader of a text note, from the text to its end point.</summary>
    public class Leader
    {
        public XYZ End { get; set; } = XYZ.Zero;
    }
}
