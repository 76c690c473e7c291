namespace BrareRio.Analysis.Data
{
    /// <summary>Support force along a line support, at the relative position xi (0..1) on the line.</summary>
    public class SupportLineForces : SupportForce
    {
        public double xi;
    }
}
