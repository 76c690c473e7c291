/*
 * Lets the user switch the analysis add-in between licensing modes. The command reads whether RXA
 * mode is active and passes that to AddInLicensingDlg, with both license types marked as
 * available. On OK, it compares the dialog's result with the starting state. A change is first
 * announced as needing a Revit restart and then written to the configuration as the RXA key, with
 * "1" or "0".
 */
using System.Windows;

namespace BrareRio.Analysis
{
    #region using directives


    using System.Windows.Controls;

    #endregion

    //------------------------------------------------------------------------------------------------------------------------------------
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Analysis.UI;
    using BrareRio.WPF;

    //------------------------------------------------------------------------------------------------------------------------------------
    [Transaction(TransactionMode.Manual)]
    public class AddInLicensing : NoLicCommand
    {
        protected override Autodesk.Revit.UI.Result subExecute(Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            try
            {
                // The mode is read once and kept for the comparison after the dialog closes.
                bool isCurrentlyRxa = Application.Instance.IsRxa;

                // create data for dialog
                //
                AddInLicensingData data = new AddInLicensingData
                {
                    IsRXA = isCurrentlyRxa,
                    IsRXAlicenseAvailable = true,
                    IsFEAlicenseAvailable = true
                };

                // open "add-in licensing" dialog
                //
                AddInLicensingDlg dlg = new AddInLicensingDlg(data, false);

                BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(dlg);
                WindowPlacingManager.Instance.Manage(dlg);
                bool? res = dlg.ShowDialog();

                // check if licensing option has been changed - if yes: write setting to cfg and inform user
                //
                if (res == true && data.IsRXA != isCurrentlyRxa)
                {
                    // give notification that a restart is needed
                    //
                    MessageBox.notification("STR_NOTIFICATION", "FEAX_MSG_REVIT_NEEDS_RESTART_TO_PROCESS_CHANGES");

                    // write new value into cfg
                    //
                    BrareRio.Registry.writeBrarerioConfigurationKey(BrareRio.ResourceProvider.RevitAddin.AnalysisAndDesign, "RXA", data.IsRXA ? "1" : "0");
                }
            }
            catch
            {
                // Any exception, whether from the dialog, the notification or the configuration
                // write, ends the command as Failed instead of propagating to Revit.
                return Autodesk.Revit.UI.Result.Failed; // failure
            }

            return Autodesk.Revit.UI.Result.Succeeded; // success
        }
    }
}
