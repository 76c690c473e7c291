// Stand-in for the Revit API (Autodesk.Revit.DB.Grid): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>A grid line element: its name and curve.</summary>
    public class Grid : Element
    {
        public Curve Curve { get; set; }

        /// <summary>The box around the grid's curve (its end points).</summary>
        public Outline GetExtents()
        {
            var outline = new Outline(Curve.GetEndPoint(0), Curve.GetEndPoint(0));
            outline.AddPoint(Curve.GetEndPoint(1));
            return outline;
        }
    }
}
