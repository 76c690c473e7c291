namespace BrareRio.Analysis.Data
{
    /// <summary>Support force of a point support.</summary>
    public class SupportPointForces : SupportForce
    {
    }
}
