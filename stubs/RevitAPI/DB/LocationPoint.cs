// Stand-in for the Revit API (Autodesk.Revit.DB.LocationPoint): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>The location of a point-based element: its point and its rotation about Z (radians).</summary>
    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point, double rotation = 0.0)
        {
            Point = point;
            Rotation = rotation;
        }

        public XYZ Point { get; set; }

        public double Rotation { get; set; }
    }
}
