namespace BrareRio.Analysis.Data
{
    /// <summary>Support force of an area support at one of its points.</summary>
    public class SupportAreaForces : SupportForce
    {
    }
}
