namespace BrareRio.Analysis.Data
{
    /// <summary>The extent of a structural member; only its centre is read.</summary>
    public class BoundingBox
    {
        public Point Center;
    }
}
