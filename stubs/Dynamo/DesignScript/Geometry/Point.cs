// Stand-in for Dynamo (Autodesk.DesignScript.Geometry.Point): not Dynamo's code, written from the nodes' use.
namespace Autodesk.DesignScript.Geometry
{
    public class Point : Geometry
    {
        private Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        /// <summary>A point in the XY plane (Z = 0).</summary>
        public static Point ByCoordinates(double x, double y)
        {
            return new Point(x, y, 0.0);
        }

        public static Point ByCoordinates(double x, double y, double z)
        {
            return new Point(x, y, z);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Point(X = {0}, Y = {1}, Z = {2})", X, Y, Z);
        }
    }
}
