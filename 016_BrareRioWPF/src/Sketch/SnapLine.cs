/*
 * Wraps a Line2D as a snap target whose distance is measured perpendicular to the segment, with
 * its bounding box spanning the two end points.
 */
using BrareRio.WPF.Math.Geo;

namespace BrareRio.WPF.Sketch
{
    public class SnapLine : ISnapGeometry2D
    {
        private Line2D _line;
        public SnapLine(Line2D line2D)
        {
            this._line = line2D;
        }
        public Line2D Line { get { return _line; } }
        public BoundingBox2D GetBoundingBox()
        {
            return new BoundingBox2D(_line.GetEndPoint(0), _line.GetEndPoint(1));
        }
        public double Distance(Point2D p)
        {
            // When the perpendicular's foot falls before 0 or beyond the length, the distance is
            // double.MaxValue, so points past either end never snap.
            double value = p.DropPerpendicular(_line);
            if (value < 0.0 || value > _line.Length) return double.MaxValue;
            return Math.Geo.Extensions.Distance(p, _line.GetPoint(value));
        }
    }
}
