/*
 * Opens SSD on the .brarerio settings file of the current system. An empty system name cancels the
 * command, because there is no fallback to the main system path here. If the settings file does
 * not exist yet, the user picks a template to create it, and declining also cancels. The command
 * then waits until the started process is ready for input, and any exception along the way is
 * logged and turned into Failed.
 */
using System;
using System.Diagnostics;
using System.IO;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.Revit;

namespace BrareRio.Analysis
{
    /// <summary>
    /// run SSD
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CallSSD2 : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            try
            {
                // get the current system
                string model_fn = SubsystemIntegration.GetCurrentSystemFullname(cmdData.Application);
                if (string.IsNullOrEmpty(model_fn))
                    return Result.Cancelled;

                // Only the extension is replaced, e.g. "C:\work\bridge.cdb" becomes
                // "C:\work\bridge.brarerio".
                string brarerio_fn = Path.ChangeExtension(model_fn, "brarerio");
                if (!File.Exists(brarerio_fn))
                {
                    // we do not have a proper settings string, lets select and use a template to initialize this one
                    bool success = ExportInitializer.SelectPririviaTemplate(base.RevitDocument, brarerio_fn, Path.Combine("ssd-templates", "Analysis_and_Design"));
                    if (!success)
                        return Result.Cancelled;
                }

                // get the executable path
                string sPgmLocation = Plugin.instance().GetAnalysisExecutablePath();
                var phelper = new ProcessHelper(sPgmLocation);

                // start up SSD
                Process proc = phelper.startSSD(brarerio_fn, " -reinit_footing /S\"" + sPgmLocation + "\"");
                // If proc is null or has no message loop, this call throws, and the catch below
                // reports Failed.
                proc.WaitForInputIdle();

                return Result.Succeeded;
            }
            catch (Exception exc)
            {
                BrareRio.Application.Instance.logError("Call SSD causes exception!", exc);
                return Result.Failed;
            }
        }
    }
}
