namespace BrareRio.Analysis.Data
{
    /// <summary>One support force of one load case, at a support given by its element Guid.</summary>
    public abstract class SupportForce : Results
    {
        public int StructuralId;
        public Point Position;
        public double PX;
        public double PY;
        public double PZ;
        public double MX;
        public double MY;
        public double MZ;
    }
}
