namespace BrareRio.Analysis.Data.Info
{
    /// <summary>A structural line from StartNode to EndNode with its cross section.</summary>
    public class StructuralLine : StructuralMember
    {
        public int StartNode;
        public int EndNode;
        public int sectionId;
    }
}
