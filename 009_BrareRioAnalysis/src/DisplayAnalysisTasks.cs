/*
 * Revit command, run with manual transaction mode, that asks the shared analysis task manager to
 * display its tasks and then always reports success.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.DB;

using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    [Transaction(TransactionMode.Manual)]
    public class DisplayAnalysisTasks : NoLicCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            AnalysisTaskManager.Instance.DisplayTasks();

            return Result.Succeeded;
        }
    }
}
