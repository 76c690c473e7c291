namespace BrareRio.Analysis.Data
{
    /// <summary>Internal forces of a member at the relative position Xi (0 start, 1 end).</summary>
    public abstract class MemberResults : Results
    {
        public int StructuralId;
        public double Xi;
        public Point Position;
        public double N;
        public double Vy;
        public double Vz;
        public double Mt;
        public double My;
        public double Mz;
    }
}
