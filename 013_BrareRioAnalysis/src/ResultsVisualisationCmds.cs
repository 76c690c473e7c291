using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Ribbon button brarerio_btn_visualiseAnalysisResults_activeView: switches the result display
    /// of the active view on or off.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class VisualiseAnalysisResultsActiveViewCmd : NoLicCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            View view = cmdData.Application.ActiveUIDocument?.ActiveGraphicalView;
            if (view == null)
                return Result.Failed;
            ResultsVisualiser.ShowAnalysisResultsActiveView(view);
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Ribbon button brarerio_btn_visualiseAnalysisResults_newView (in the pulldown
    /// brarerio_btn_visualiseAnalysisResults): shows the results in a new result view duplicated
    /// from the active view.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class VisualiseAnalysisResultsNewViewCmd : NoLicCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            View view = cmdData.Application.ActiveUIDocument?.ActiveGraphicalView;
            if (view == null)
                return Result.Failed;
            return ResultsVisualiser.ShowAnalysisResultsNewView(view) ? Result.Succeeded : Result.Cancelled;
        }
    }
}
