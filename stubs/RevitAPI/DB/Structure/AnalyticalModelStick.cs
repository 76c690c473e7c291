// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.AnalyticalModelStick): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>The analytical model of a line element (beam, column, brace).</summary>
    public class AnalyticalModelStick : AnalyticalModel
    {
        public AnalyticalModelStick(ElementId elementId) : base(elementId)
        {
        }
    }
}
