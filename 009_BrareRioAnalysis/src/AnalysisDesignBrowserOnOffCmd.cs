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
            DockablePane pane = cmdData.Application.GetDockablePane(PaneId);
            if (pane.IsShown())
                pane.Hide();
            else
                pane.Show();
            // the button sits in the manage panel's UserInterface pulldown, when the ribbon has one
            if (RevitRibbonHelper.getPanelItem(cmdData.Application, "brarerio_fea_manage_panel", "UserInterface") != null)
                RevitRibbonHelper.setDesignBrowserButtonHooked(pane.IsShown(), cmdData.Application);
            return Result.Succeeded;
        }
    }
}
