namespace BrareRio.Analysis.Data.Info
{
    /// <summary>A structural member of the analysis model, tied to its Revit element by Guid.</summary>
    public class StructuralMember
    {
        public int Id;
        public string Guid;
        public string Title;

        public StructuralMember()
        {
            Id = 0;
            Guid = string.Empty;
            Title = string.Empty;
        }
    }
}
