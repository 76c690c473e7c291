namespace BrareRio.Analysis.Data.Info
{
    /// <summary>The stressing data of a tendon: its geometry and elongations at start and end [mm].</summary>
    public class TendonData
    {
        public int Id;
        public string Name;
        public int GeometryId;
        public double ElongationAtStart;
        public double ElongationAtEnd;
    }
}
