using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The result documents of a project for the publishing dialog: the reports (.plb) the
    /// analysis and the designs write into the project's system folder and its subfolders. They
    /// open in the report browser (ursula.exe) of the analysis programs.
    /// </summary>
    public class AnalysisResultDocumentHelper : IResultDocumentManagement
    {
        private readonly Document _doc;

        public AnalysisResultDocumentHelper(Document doc)
        {
            _doc = doc;
        }

        /// <summary>The folder of the main system; empty while the project is not saved.</summary>
        public string HomePath
        {
            get
            {
                string systemPath = Application.Instance.MainSystemPathName(_doc);
                return string.IsNullOrEmpty(systemPath) ? string.Empty : Path.GetDirectoryName(systemPath);
            }
        }

        /// <summary>
        /// One item per report, grouped by its folder relative to the home folder (the reports
        /// of the main system directly in it), with paths relative to the home folder.
        /// </summary>
        public List<ResultDocumentPackagingItem> GetResultDocumentCandidates()
        {
            List<ResultDocumentPackagingItem> items = new List<ResultDocumentPackagingItem>();
            string home = HomePath;
            if (string.IsNullOrEmpty(home) || !Directory.Exists(home))
                return items;

            foreach (string file in Directory.GetFiles(home, "*.plb", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                string folder = Path.GetDirectoryName(file);
                string relativeFolder = folder.Length > home.Length ? folder.Substring(home.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : string.Empty;
                items.Add(new ResultDocumentPackagingItem
                {
                    Category = relativeFolder.Length == 0 ? Path.GetFileName(home) : relativeFolder,
                    Reference = Path.GetFileNameWithoutExtension(file),
                    SourcePath = relativeFolder,
                    FileName = Path.GetFileName(file),
                    TsCreated = File.GetLastWriteTime(file)
                });
            }
            return items;
        }

        public void Open(string path)
        {
            StartReportBrowsing(path, null);
        }

        /// <summary>Starts the report browser on the report, the further reports appended.</summary>
        public string StartReportBrowsing(string mainFilePath, List<string> additionalFiles)
        {
            if (!Path.IsPathRooted(mainFilePath))
                mainFilePath = Path.Combine(HomePath, mainFilePath);
            if (!File.Exists(mainFilePath))
                return LocalResources.Instance.GetString("WARNING_MISSING_CDB_WITH_ANALYSIS_SYSTEM");

            string programPath = Plugin.instance().GetAnalysisExecutablePath();
            string arguments = string.Concat((additionalFiles ?? new List<string>()).Select(f => " \"" + f + "\"")) + " /S\"" + programPath + "\"";
            Process process = new ProcessHelper(programPath).createProcess("ursula.exe", mainFilePath, arguments);
            if (process == null || !process.Start())
                return "ursula.exe could not be started.";
            return string.Empty;
        }
    }
}
