/*
 * Launches ursula.exe on the .plb file beside the current system file, falling back to the main
 * system path when the subsystem integration gives a blank name. The command returns Failed when
 * the file is missing, when ProcessHelper builds no process or when the start fails. Otherwise it
 * returns Succeeded at once, without waiting for the program.
 */
using BrareRio.Revit;
using System.IO;
using System.Diagnostics;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// run Ursula
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class CallPlb : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            string model_fn = SubsystemIntegration.GetCurrentSystemFullname(cmdData.Application);
            if (string.IsNullOrWhiteSpace(model_fn))
            {
                model_fn = BrareRio.Application.Instance.MainSystemPathName();
            }
            // Only the extension changes, e.g. "C:\work\bridge.brarerio" becomes
            // "C:\work\bridge.plb".
            string plb_fn = Path.ChangeExtension(model_fn, "plb");
            if (!File.Exists(plb_fn))
            {
                // The missing-file notice uses the same resource keys as the animator command.
                MessageBox.notification("STR_INFORMATION", "WARNING_MISSING_CDB_WITH_ANALYSIS_SYSTEM");
                return Result.Failed;
            }
            
            string sPgmLocation = Plugin.instance().GetAnalysisExecutablePath();
            var phelper = new ProcessHelper(sPgmLocation);
            // Quoting the /S directory keeps a path with spaces as one argument.
            Process process = phelper.createProcess("ursula.exe", plb_fn, " /S\"" + sPgmLocation + "\"");
            if (process == null)
            {
                return Result.Failed;
            }
            bool started = process.Start();
            if (!started)
                return Result.Failed;

            return Result.Succeeded;
        }
    }
}
