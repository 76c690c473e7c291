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

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
