namespace BrareRio.Analysis.Data
{
    /// <summary>A result row of one load case at the element given by its Guid.</summary>
    public abstract class Results
    {
        public int LoadCaseId;
        public string Guid;
    }
}
