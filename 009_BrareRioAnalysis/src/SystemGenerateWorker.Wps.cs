using System.IO;
using Autodesk.Revit.DB;
using BrareRio.FileSystem;

namespace BrareRio.Analysis
{
    public static partial class SystemGenerateWorker
    {
        /// <summary>
        /// Schedules the solver sps.exe, found in the analysis program folder, on the .dat file as
        /// a task of the analysis task monitor and starts it. False when the file or the program is
        /// missing or the task could not be scheduled.
        /// </summary>
        public static bool StartWPS(Document doc, string datFile)
        {
            if (string.IsNullOrEmpty(datFile) || !File.Exists(datFile))
                return false;

            string sps = findSps();
            if (sps == null)
                return false;

            if (!AnalysisTaskManager.Instance.AddTask(sps, Path.GetDirectoryName(datFile), spsOptions(datFile, sps),
                    Path.GetFileNameWithoutExtension(datFile), string.Empty, null))
                return false;

            AnalysisTaskManager.Instance.StartWaitingTasks();
            return true;
        }

        /// <summary>The solver sps.exe of the analysis program folder; null, after a notice, when it is missing.</summary>
        private static string findSps()
        {
            string sps = new FindFile(Plugin.instance().GetAnalysisExecutablePath()).find("sps.exe")?.fullpath;
            if (string.IsNullOrEmpty(sps))
            {
                MessageBox.notification("FEAX_ALERT_TITLE_EMERGENCY",
                    string.Format(LocalResources.Instance.GetString("FEAX_ALERT_PROGRAM_NOT_FOUND"), "sps.exe"));
                return null;
            }
            return sps;
        }

        /// <summary>The solver's options: the .dat file (quoted, so a name with spaces stays one argument), the program folder, UTF-8.</summary>
        private static string spsOptions(string datFile, string sps)
        {
            return "\"" + datFile + "\"" + string.Format(" /S\"{0}\"", Path.GetDirectoryName(sps)) + " /utf8";
        }
    }
}
