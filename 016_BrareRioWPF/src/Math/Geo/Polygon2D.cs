using System.Collections.Generic;

namespace BrareRio.WPF.Math.Geo
{
    /// <summary>
    /// A closed polygon given by its corner points in order; the last corner joins the first.
    /// </summary>
    public class Polygon2D : List<Point2D>
    {
        public Polygon2D()
        { }

        public Polygon2D(int capacity) : base(capacity)
        { }

        public Polygon2D(IEnumerable<Point2D> points) : base(points)
        { }

        public static Polygon2D Create(IEnumerable<Point2D> points)
        {
            return new Polygon2D(points);
        }
    }
}
