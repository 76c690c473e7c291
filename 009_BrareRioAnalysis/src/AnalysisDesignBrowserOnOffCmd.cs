using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Ribbon command brarerio_btn_show_designbrowser: shows the design browser pane when it is
    /// hidden and hides it when it is shown; the button's check image follows.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class AnalysisDesignBrowserOnOffCmd : NoLicCommand
    {
        /// <summary>The id the design browser pane is registered under.</summary>
        public static readonly DockablePaneId PaneId = new DockablePaneId(new Guid("b3f0c1e2-7a4d-4c59-9e1b-2d6f8a0c5e17"));

        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            bool shown = TogglePane(cmdData.Application, PaneId);
            // the button sits in the manage panel's UserInterface pulldown, when the ribbon has one
            if (RevitRibbonHelper.getPanelItem(cmdData.Application, "brarerio_fea_manage_panel", "UserInterface") != null)
                RevitRibbonHelper.setDesignBrowserButtonHooked(shown, cmdData.Application);
            return Result.Succeeded;
        }

        /// <summary>Shows the pane when it is hidden and hides it when it is shown; true when it is now shown.</summary>
        internal static bool TogglePane(UIApplication app, DockablePaneId paneId)
        {
            DockablePane pane = app.GetDockablePane(paneId);
            if (pane.IsShown())
                pane.Hide();
            else
                pane.Show();
            return pane.IsShown();
        }
    }
}
