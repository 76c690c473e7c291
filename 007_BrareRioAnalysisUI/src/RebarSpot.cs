namespace BrareRio.Analysis.UI
{
    /// <summary>One bar in the section drawing: its centre (x, y) and diameter d.</summary>
    public struct RebarSpot
    {
        public double x;
        public double y;
        public double d;
    }
}
