// Stand-in for Dynamo (Autodesk.DesignScript.Geometry.Line): not Dynamo's code, written from the nodes' use.
using System;

namespace Autodesk.DesignScript.Geometry
{
    public class Line : Geometry
    {
        private Line(Point start, Point end)
        {
            // The line keeps its own copies, so disposing the points it was made from leaves it whole.
            StartPoint = Point.ByCoordinates(start.X, start.Y, start.Z);
            EndPoint = Point.ByCoordinates(end.X, end.Y, end.Z);
        }

        public Point StartPoint { get; }
        public Point EndPoint { get; }

        public double Length
        {
            get
            {
                double dx = EndPoint.X - StartPoint.X, dy = EndPoint.Y - StartPoint.Y, dz = EndPoint.Z - StartPoint.Z;
                return Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }
        }

        public static Line ByStartPointEndPoint(Point startPoint, Point endPoint)
        {
            if (startPoint == null) throw new ArgumentNullException(nameof(startPoint));
            if (endPoint == null) throw new ArgumentNullException(nameof(endPoint));
            return new Line(startPoint, endPoint);
        }
    }
}
