namespace BrareRio.Analysis.UI
{
    /// <summary>A report in the order of a combined view.</summary>
    public class ResultDocumentScheduleItem
    {
        public string Designation { get; set; } = string.Empty;

        public string FilePath { get; set; } = string.Empty;

        public override string ToString() => Designation;
    }
}
