// The kinds of the column design's analysis settings: written from its caller (Calculation); the
// first commit lacks it.
namespace BrareRio.Analysis.Column
{
    public static class ColumnAnalysisDesign
    {
        /// <summary>
        /// Where the geometric imperfection of a column design comes from: from the column itself
        /// (Member), or from the bracing system (Brace), for which no column imperfection is written.
        /// </summary>
        public enum ImperfectionSource
        {
            Member,
            Brace,
        }
    }
}
