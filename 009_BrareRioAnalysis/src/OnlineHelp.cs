/*
 * Two ribbon commands that open help pages in a browser through Revit's URL-type ContextualHelp.
 * They share the help root registered for IL_FEA_INT: one opens index.html and the other
 * release_notes.html. The file name is appended directly, so the root must end with a separator,
 * e.g. ".../help/" gives ".../help/index.html".
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

using RVTAnalysis = BrareRio.Analysis;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Ribbon command to show the online help in a browser
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CmdOnlineHelp : RVTAnalysis.NoLicCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            ContextualHelp help = new ContextualHelp(ContextualHelpType.Url,
                                                     Application.Instance.HelpRootPath[ResourceProvider.RevitAddin.IL_FEA_INT] + @"index.html");
            // Launch hands the URL to the browser and returns, so the command always reports
            // Succeeded.
            help.Launch();
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Ribbon command to show the release notes in a browser
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CmdOnlineReleaseNotes : RVTAnalysis.NoLicCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            // Same root as the help command; only the page name differs.
            ContextualHelp help = new ContextualHelp(ContextualHelpType.Url,
                                                     Application.Instance.HelpRootPath[ResourceProvider.RevitAddin.IL_FEA_INT] + @"release_notes.html");
            help.Launch();
            return Result.Succeeded;
        }
    }
}
