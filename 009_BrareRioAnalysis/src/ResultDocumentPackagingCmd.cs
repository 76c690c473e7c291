/*
 * Collects the result-document candidates of the active document into the Supply list of the
 * dialog data. It then shows the packaging dialog modally, owned by the Revit main window, and
 * passes it the same helper. Any exception is turned into Failed, with its message handed back to
 * Revit.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using BrareRio.WPF;
using BrareRio.Threading;
using BrareRio.Analysis.UI;
using BrareRio.Analysis;

namespace BrareRio.Analysis
{
    /// <summary>
    /// In ReadOnly transaction mode Revit does not let this command start transactions on the
    /// document.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
    class ResultDocumentPackagingCmd : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                ResultDocumentPackagingDlgData data = new ResultDocumentPackagingDlgData();
                AnalysisResultDocumentHelper analysisResultDocumentHelper = new AnalysisResultDocumentHelper(revit.Application.ActiveUIDocument.Document);

                foreach (ResultDocumentPackagingItem item in analysisResultDocumentHelper.GetResultDocumentCandidates())
                {
                    data.Supply.Add(item);
                }

                ResultDocumentPackagingDlg dlg = new ResultDocumentPackagingDlg(data, analysisResultDocumentHelper);
                RevitProcess.instance().setMainWindowAsOwner(dlg);
                BrareRio.WPF.WindowPlacingManager.Instance.Manage(dlg);
                // The dialog's result is not checked, so the command returns Succeeded however the
                // dialog was closed.
                dlg.ShowDialog();

                return Result.Succeeded;
            }
            catch (Exception e)
            {
                message = e.Message;
                return Result.Failed;
            }
        }
    }
}
