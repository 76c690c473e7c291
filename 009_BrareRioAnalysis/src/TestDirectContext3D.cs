/*
 * Advances the TestPreview singleton to its next scene in the active graphical view, and returns
 * Failed when no graphical view is active.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.Threading;

namespace BrareRio.Analysis
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class TestDirectContext3D : NoLicCommand
    {
        protected override Autodesk.Revit.UI.Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set )
        {
            UIApplication rvtUIApp = cmdData.Application;
            UIDocument rvtUIDoc = rvtUIApp.ActiveUIDocument;
            Document rvtDoc = rvtUIDoc.Document;

            View activeView = rvtUIDoc.ActiveGraphicalView;

            if (activeView == null)
            {
                return Autodesk.Revit.UI.Result.Failed;
            }

            // The view is passed in so that the preview scene is tied to the view active at this
            // call.
            TestPreview.Instance.NextScene(activeView);

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
