namespace BrareRio.Analysis.Data
{
    /// <summary>The extent of a cross section in its y and z directions [m].</summary>
    public class CrossSectionBoundingBox
    {
        public double YMin;
        public double YMax;
        public double ZMin;
        public double ZMax;
    }
}
