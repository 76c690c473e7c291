using System.Diagnostics;
using System.IO;

namespace BrareRio.Analysis
{
    /// <summary>
    /// This command executes the Windows command line interpreter (cmd.exe) in the working directory of the BrareRio system file.
    /// The path variable is extended by the BrareRio executable directory.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CallCmd : NoLicCommand
    {
        protected override Autodesk.Revit.UI.Result subExecute(Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // get the system file
            string sPath = BrareRio.Application.Instance.MainSystemPathName();
            if (CheckAndNotify.IsInvalidPathName(sPath))
                return Autodesk.Revit.UI.Result.Failed;
            // The console starts in the folder that holds the main system file.
            string cwd = Path.GetDirectoryName(sPath);

            Process cmdProc = new Process();
            cmdProc.StartInfo.FileName = "cmd.exe";
            cmdProc.StartInfo.WorkingDirectory = cwd;
            // This must stay false. Otherwise the changed environment variables cannot be applied
            // to the child process.
            cmdProc.StartInfo.UseShellExecute = false;
            // The key is case-insensitive, so "path" is PATH. Prepending lets the analysis
            // executables resolve before anything else on the inherited PATH.
            cmdProc.StartInfo.EnvironmentVariables["path"] = Plugin.instance().GetAnalysisExecutablePath() + ";" + cmdProc.StartInfo.EnvironmentVariables["path"];
            cmdProc.Start();

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
