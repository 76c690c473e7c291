// Stand-in for the Revit API (Autodesk.Revit.DB.LocationCurve): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>The location of a line-based element: its curve.</summary>
    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve)
        {
            Curve = curve;
        }

        public Curve Curve { get; set; }
    }
}
