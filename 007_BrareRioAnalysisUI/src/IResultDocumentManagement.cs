using System.Collections.Generic;

namespace BrareRio.Analysis.UI
{
    /// <summary>What the publishing dialog needs from the host: the project home and the report viewer.</summary>
    public interface IResultDocumentManagement
    {
        /// <summary>The folder relative document paths start from.</summary>
        string HomePath { get; }

        /// <summary>Opens a document for a preview.</summary>
        void Open(string path);

        /// <summary>Shows a report with further reports appended; returns an error text, empty when it started.</summary>
        string StartReportBrowsing(string mainFilePath, List<string> additionalFiles);
    }
}
