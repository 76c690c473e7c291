namespace BrareRio.Analysis.Data.Info
{
    /// <summary>A station of a design element at the relative position Xi.</summary>
    public class DesignSections
    {
        public double Xi;
        public Point Position;
    }
}
