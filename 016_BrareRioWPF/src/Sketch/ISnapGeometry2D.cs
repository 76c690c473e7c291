using BrareRio.WPF.Math.Geo;

namespace BrareRio.WPF.Sketch
{
    /// <summary>
    /// A geometry a point can snap to: kept in a SnapBox by its bounding box, found by distance.
    /// </summary>
    public interface ISnapGeometry2D
    {
        BoundingBox2D GetBoundingBox();

        double Distance(Point2D p);
    }
}
