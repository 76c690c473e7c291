using System.Collections.Generic;

namespace BrareRio.Analysis
{
    /// <summary>What the results import dialog offers and what the user chose.</summary>
    public class ResultsImportDlgData
    {
        /// <summary>The names of the calculated systems, in the order of their CDB map.</summary>
        public List<string> Systems { get; set; } = new List<string>();

        public int SelectedSystemIndex { get; set; }

        /// <summary>The name of the result package group.</summary>
        public string ResultPackName { get; set; } = string.Empty;

        public bool ImportMesh { get; set; }
    }
}
