/*
 * Shows the add-in's version information dialog, built from the about-HTML file path supplied by
 * AnalysisAndDesignVersionAgent and owned by the Revit main window.
 */
using System.Windows;
using BrareRio.WPF;

namespace BrareRio.Analysis
{
    #region Using directives

    using System.Xml.Schema;
    using System.Windows.Forms;

    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.ApplicationServices;

    #endregion

    //------------------------------------------------------------------------------------------------------------------------------------
    [Transaction(TransactionMode.Manual)]
    public class FeaExtensionsAbout : NoLicCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            var doc = this.RevitUIApplication.ActiveUIDocument.Document;
            var sVersionInfoFile = AnalysisAndDesignVersionAgent.Instance.AboutHtmlFilepath;

            var vidlg = new VersionInfoDlg(sVersionInfoFile);
            BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(vidlg);
            WindowPlacingManager.Instance.Manage(vidlg);
            vidlg.ShowDialog();
            
            // Cancelled is returned after the dialog closes, whatever its outcome.
            return Result.Cancelled;
        }
    }
}
