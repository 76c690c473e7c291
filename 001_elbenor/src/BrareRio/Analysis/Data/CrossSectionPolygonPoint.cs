namespace BrareRio.Analysis.Data
{
    public class CrossSectionPolygonPoint
    {
        public CrossSectionPolygonPoint()
        {
        }

        public CrossSectionPolygonPoint(double y, double z)
        {
            Y = y;
            Z = z;
        }

        /// <summary>A point with a radius starts an arc (a fillet) of that radius.</summary>
        public CrossSectionPolygonPoint(double y, double z, double radius) : this(y, z)
        {
            Radius = radius;
        }

        public double Y { get; set; }

        public double Z { get; set; }

        public double Radius { get; set; }
    }
}
