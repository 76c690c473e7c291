using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using BrareRio.Revit.Supplements;
using Supplements = BrareRio.Revit.Supplements;
using BrareRio.Threading;
using BrareRio.WPF;
using DB = BrareRio.DB;
using Autodesk.Revit.UI.Selection;

namespace BrareRio.Analysis
{
    #region Diagnosis

    /// <summary>
    /// Display late error from cdb file
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class DisplayErrorMessages : NoLicCommand
    {
        /// <summary>
        /// The method executed in a transaction.
        /// </summary>
        protected override Autodesk.Revit.UI.Result subExecute(
            Autodesk.Revit.UI.ExternalCommandData cmdData,
            ref string message,
            Autodesk.Revit.DB.ElementSet element_set)
        {
            // read latest error messages from cdb

            if (Supplements.FailureHandler.CountMessages() == 0)
            {
                // Determines the cdb-file that corresponds to the current model
                string cdb_path = Application.Instance.MainSystemPathName(RevitDocument);

                // The cdb is read only when nothing is queued yet, so a second run does not queue
                // the same cdb messages twice. The using block closes the file before any window
                // is shown.
                using (DB.FileCdb cdb = new DB.FileCdb())
                {
                    // If the file cannot be opened, nothing is queued and the command falls
                    // through to the "no errors" box.
                    if (cdb.open(cdb_path) == DB.CdbError.Okay)
                    {
                        // Read the error messages stored in the cdb...
                        IList<DB.CdbErrorData> data = DB.CdbHelper.ReadErrorMessages(cdb);

                        //...and queue them as messages of the current document.
                        SystemGenerateWorker.AddCdbMessages(RevitDocument, data);
                    }
                }
            }

            // This is counted again on purpose: the count now includes any messages just loaded
            // from the cdb.
            if (Supplements.FailureHandler.CountMessages() > 0)
            {
                //
                // Show messages in window
                //
                UIDocument uidoc = cmdData.Application.ActiveUIDocument;
                // This shows every queued message at once, whether it was queued earlier or just
                // loaded from the cdb.
                Supplements.FailureHandler.TreatFailures(uidoc);
            }
            else
            {
                // There are no queued messages, therefore inform the user

                showNoErrorsBox(cmdData);
            }

            // This returns Succeeded even when no errors exist, because the info box has already
            // reported that.
            return Result.Succeeded;
        }

        // The box stands in its own method, so that the command runs where WPF is not at hand.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void showNoErrorsBox(Autodesk.Revit.UI.ExternalCommandData cmdData)
        {
                InfoBox info = new InfoBox(LocalResources.Instance.GetString("CMD_STR_RECENT_ERRORS"), LocalResources.Instance.GetString("MOD_CHECK_MSG_NO_ERRORS_QUEUED"));
                // The Revit main window owns the box so it stays in front of Revit while the modal
                // dialog is open.
                RevitProcess.instance().setMainWindowAsOwner(info);
                // The box is placed relative to the top-left corner of the Revit main window.
                WindowPlacingManager.Instance.Manage(info, cmdData.Application.MainWindowExtents.Left, cmdData.Application.MainWindowExtents.Top);
                info.ShowDialog();
        }
    }

    /// <summary>
    /// Isolate the selection (or a single pick) and show their adjacent seletion within the active view.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class IsolateAdjacentElementsTemporarily : AnalysisCommand
    {
        /// <summary>
        /// The method executed in a transaction.
        /// </summary>
        protected override Autodesk.Revit.UI.Result subExecute(
            Autodesk.Revit.UI.ExternalCommandData cmdData,
            ref string message,
            Autodesk.Revit.DB.ElementSet element_set)
        {
            Autodesk.Revit.UI.UIDocument uidoc = cmdData.Application.ActiveUIDocument;

            // load the building manager instance and request initialization (if necessary)
            BuildingManager manager = BuildingManager.GetInitializedInstance(RevitDocument);
            BuildingGraph graph = manager?.BuildingGraph;
            // A null manager, a null graph and an empty graph all count as a failed graph build.
            // This guard must come before any later use of graph.
            if ((graph?.CountNodes ?? 0) < 1)
            {
                //FEAX_STR_BUILDING_MANAGER_FAILS_ALERT text="The creation of the building graph failed."
                MessageBox.error.Invoke("FEAX_STR_BUILDING_MANAGER_FAILS_ALERT");
                // The command returns before any selection prompt, so the user is never asked to
                // pick when there is no graph.
                return Autodesk.Revit.UI.Result.Failed;
            }

            Autodesk.Revit.DB.View view = uidoc.ActiveGraphicalView;

            //
            // get the current selection set
            //
            List<Autodesk.Revit.DB.ElementId> selection = RevitUIDocument.Selection.GetElementIds().ToList();
            // The current selection is used when there is one. Only an empty selection leads to an
            // interactive pick.
            if (selection.Count == 0)
            {
                // no selection (Revit elements) available, therefore pick an element from the active view...
                try
                {
                    // The user can pick several elements, and finishes the pick in the Revit UI.
                    // Cancelling throws OperationCanceledException instead of returning an empty
                    // list.
                    IList<Autodesk.Revit.DB.Reference> pick = RevitUIDocument.Selection.PickObjects(Autodesk.Revit.UI.Selection.ObjectType.Element, "Pick Elements");
                    selection = pick.Select(e => e.ElementId).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // Do nothing special on user cancel.
                    // Selection may have been cleared.
                    selection.Clear(); // just to be sure
                }
            }
            // This is reached with an empty list either after a cancel or after a pick that was
            // finished with nothing chosen.
            if (selection.Count == 0)
            {
                // no selection available again - hence nothing to do
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            // Find all nodes (FEM/FEMIX elements) for the selection
            List<BuildingGraph.Node> nodes = graph.FindNodes(selection);

            //
            // Collect all directory adjacent members and component adjacent analyical models
            //
            List<Autodesk.Revit.DB.ElementId> collection = new List<Autodesk.Revit.DB.ElementId>();
            // Each node adds two ids, the physical member and its analytical model, so both show
            // in the isolated view. For example, 2 nodes give 4 ids before any relations are
            // added.
            foreach (BuildingGraph.Node n in nodes)
            {
                // add the physical elements
                collection.Add(n.Member);
                // add the analytical elements
                collection.Add(RevitDocument.GetElement(n.Member).GetAnalyticalModelId());
            }

            // All relations
            var components = from r in graph.AdjacentRelations(collection, BuildingGraph.Relation.TypeEnum.ToAll)
                             select RevitDocument.GetElement(r.Target.Member)?.GetAnalyticalModel()?.Id;

            // Relation targets are added after the seed ids, so the selection itself always stays
            // in the isolated set.
            collection.AddRange(components);

            // isolate all found Revit elements temporarily
            using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(RevitDocument))
            {
                trans.Start("Isolating elements");
                // Temporary isolation changes the view, so it needs this transaction under the
                // Manual transaction mode. It replaces any temporary isolation already active in
                // the view.
                view.IsolateElementsTemporary(collection);
                trans.Commit();
            }

            // Revit, not this command, ends the temporary isolation when the user resets it in the
            // view.
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }


    /// <summary>
    /// Isolate the selection (or a single pick) and show their supporting elements within the active view.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class IsolateSupportingElementsTemporarily : AnalysisCommand
    {
        /// <summary>
        /// The method executed in a transaction.
        /// </summary>
        protected override Autodesk.Revit.UI.Result subExecute(
            Autodesk.Revit.UI.ExternalCommandData cmdData,
            ref string message,
            Autodesk.Revit.DB.ElementSet element_set)
        {
            Autodesk.Revit.UI.UIDocument uidoc = cmdData.Application.ActiveUIDocument;

            // load the building manager instance and request initialization (if necessary)
            BuildingManager manager = BuildingManager.GetInitializedInstance(RevitDocument);
            BuildingGraph graph = manager?.BuildingGraph;
            // This is the same guard as in the adjacent-elements command: a missing or empty graph
            // aborts before any picking.
            if ((graph?.CountNodes ?? 0) < 1)
            {
                //FEAX_STR_BUILDING_MANAGER_FAILS_ALERT text="The creation of the building graph failed."
                MessageBox.error.Invoke("FEAX_STR_BUILDING_MANAGER_FAILS_ALERT");
                return Autodesk.Revit.UI.Result.Failed;
            }

            Autodesk.Revit.DB.View view = uidoc.ActiveGraphicalView;

            //
            // get the current selection set
            //
            List<Autodesk.Revit.DB.ElementId> selection = RevitUIDocument.Selection.GetElementIds().ToList();
            // A pick happens only when nothing is selected beforehand.
            if (selection.Count == 0)
            {
                // no selection (Revit elements) available, therefore pick an element from the active view...
                try
                {
                    // Cancelling the pick throws. The catch below turns a cancel into an empty
                    // selection.
                    IList<Autodesk.Revit.DB.Reference> pick = RevitUIDocument.Selection.PickObjects(Autodesk.Revit.UI.Selection.ObjectType.Element, "Pick Elements");
                    selection = pick.Select(e => e.ElementId).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // Do nothing special on user cancel.
                    // Selection may have been cleared.
                    selection.Clear(); // just to be sure
                }
            }
            // An empty selection ends the command as Cancelled, not as Failed.
            if (selection.Count == 0)
            {
                // no selection available again - hence nothing to do
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            // Find all nodes (FEM/FEMIX elements) for the selection
            List<BuildingGraph.Node> nodes = graph.FindNodes(selection);

            //
            // Collect all directory adjacent members and component adjacent analyical models
            //
            List<Autodesk.Revit.DB.ElementId> collection = new List<Autodesk.Revit.DB.ElementId>();
            // The seed list holds the physical and the analytical id for each node found. This
            // same list is also the input to SupportRelations.
            foreach (BuildingGraph.Node n in nodes)
            {
                // add the physical elements
                collection.Add(n.Member);
                // add the analytical elements
                collection.Add(RevitDocument.GetElement(n.Member).GetAnalyticalModelId());
            }

            // All relations to the analytically supporting elements...
            var components = from r in graph.SupportRelations(collection)
                             select RevitDocument.GetElement(r.Target.Member)?.GetAnalyticalModel()?.Id;

            // Supporting elements are added as analytical model ids only, never as physical
            // members.
            collection.AddRange(components);

            // isolate all found Revit elements temporarily
            using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(RevitDocument))
            {
                trans.Start("Isolating elements");
                // The isolation is temporary and is kept in the view, not as a model change the
                // user sees.
                view.IsolateElementsTemporary(collection);
                trans.Commit();
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    /// <summary>
    /// Isolate the selection (or a single pick) and show the elements acting on them within the active view.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class IsolateActingElementsTemporarily : AnalysisCommand
    {
        /// <summary>
        /// The method executed in a transaction.
        /// </summary>
        protected override Autodesk.Revit.UI.Result subExecute(
            Autodesk.Revit.UI.ExternalCommandData cmdData,
            ref string message,
            Autodesk.Revit.DB.ElementSet element_set)
        {
            Autodesk.Revit.UI.UIDocument uidoc = cmdData.Application.ActiveUIDocument;

            // load the building manager instance and request initialization (if necessary)
            BuildingManager manager = BuildingManager.GetInitializedInstance(RevitDocument);
            BuildingGraph graph = manager?.BuildingGraph;
            // This is the same graph guard as in the other isolate commands.
            if ((graph?.CountNodes ?? 0) < 1)
            {
                //FEAX_STR_BUILDING_MANAGER_FAILS_ALERT text="The creation of the building graph failed."
                MessageBox.error.Invoke("FEAX_STR_BUILDING_MANAGER_FAILS_ALERT");
                return Autodesk.Revit.UI.Result.Failed;
            }

            Autodesk.Revit.DB.View view = uidoc.ActiveGraphicalView;

            //
            // get the current selection set
            //
            List<Autodesk.Revit.DB.ElementId> selection = RevitUIDocument.Selection.GetElementIds().ToList();
            if (selection.Count == 0)
            {
                // no selection (Revit elements) available, therefore pick an element from the active view...
                IList<Autodesk.Revit.DB.Reference> pick = RevitUIDocument.Selection.PickObjects(Autodesk.Revit.UI.Selection.ObjectType.Element, "Pick Elements");
                // A cancel here is not caught in this method, so it leaves subExecute as an
                // exception.
                selection = pick.Select(e => e.ElementId).ToList();
            }
            if (selection.Count == 0)
            {
                // no selection available again - hence nothing to do
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            // Find all nodes (FEM/FEMIX elements) for the selection
            List<BuildingGraph.Node> nodes = graph.FindNodes(selection);

            //
            // Collect all directory adjacent members and component adjacent analyical models
            //
            List<Autodesk.Revit.DB.ElementId> collection = new List<Autodesk.Revit.DB.ElementId>();
            // Each node adds its physical member and its analytical model id.
            foreach (BuildingGraph.Node n in nodes)
            {
                // add the physical elements
                collection.Add(n.Member);
                // add the analytical elements
                collection.Add(RevitDocument.GetElement(n.Member).GetAnalyticalModelId());
            }

            // All "acting on" relations
            var components = from r in graph.AdjacentRelations(collection, BuildingGraph.Relation.TypeEnum.ToAll)
                             where r.Type == BuildingGraph.Relation.TypeEnum.ToActingElement
                             select RevitDocument.GetElement(r.Target.Member)?.GetAnalyticalModel()?.Id;

            // Only ToActingElement relations pass the where filter. This is a subset of what the
            // adjacent-elements command adds.
            collection.AddRange(components);

            // isolate all found Revit elements temporarily
            using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(RevitDocument))
            {
                trans.Start("Isolating elements");
                // The seed elements are always isolated, even when no acting element is found.
                view.IsolateElementsTemporary(collection);
                trans.Commit();
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    #endregion Diagnosis

    #region Loads

    /// <summary>
    /// Test command that generates Revit native area loads on analytical surfaces.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CreateHostedAreaLoads : AnalysisCommand
    {
        /// <summary>
        /// The method executed in a transaction.
        /// </summary>
        protected override Autodesk.Revit.UI.Result subExecute(
            Autodesk.Revit.UI.ExternalCommandData cmdData,
            ref string message,
            Autodesk.Revit.DB.ElementSet element_set)
        {
            //
            // get the current selection set
            //
            List<Autodesk.Revit.DB.ElementId> selection = RevitUIDocument.Selection.GetElementIds().ToList();
            // As in the isolate commands, a pick happens only when nothing is selected beforehand.
            if (selection.Count == 0)
            {
                // no selection (Revit elements) available, therefore pick elements from the active view...
                IList<Autodesk.Revit.DB.Reference> pick = RevitUIDocument.Selection.PickObjects(Autodesk.Revit.UI.Selection.ObjectType.Element, "Pick Analytical Surface");
                selection = pick.Select(e => e.ElementId).ToList();
            }
            // A pick finished with no elements ends the command here, before a transaction is
            // started.
            if (selection.Count == 0)
            {
                // no selection available again - hence nothing to do
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            // create area loads for the selected analytical surfaces
            using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(RevitDocument))
            {
                trans.Start("Create Area Loads");
                // The selection may mix element types. Only analytical surfaces get a load.
                foreach (var id in selection)
                {
                    Autodesk.Revit.DB.Element elem = RevitDocument.GetElement(id);
                    // Ids that do not resolve, and non-surface elements, are skipped silently.
                    if (elem != null && elem is Autodesk.Revit.DB.Structure.AnalyticalModelSurface)
                    {
                        Autodesk.Revit.DB.Structure.AnalyticalModelSurface surf = elem as Autodesk.Revit.DB.Structure.AnalyticalModelSurface;
                        // Every surface gets the same force vector (0, 0, -10), pointing along
                        // negative Z, in Revit internal units. Passing null for the last argument
                        // leaves the load type unset.
                        Autodesk.Revit.DB.Structure.AreaLoad AL = Autodesk.Revit.DB.Structure.AreaLoad.Create(RevitDocument, surf, new Autodesk.Revit.DB.XYZ(0, 0, -10.0), null);
                    }
                }
                // The commit runs even when no surface was found, so an empty transaction can be
                // recorded.
                trans.Commit();
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
    #endregion

    #region Tests

    /// <summary>
    /// This test command only checks that the active model's analysis database can be initialised
    /// and a work instance obtained.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class TestInitializeSystem : AnalysisCommand
    {
        /// <summary>
        /// The method executed in a transaction.
        /// </summary>
        protected override Autodesk.Revit.UI.Result subExecute(
            Autodesk.Revit.UI.ExternalCommandData cmdData,
            ref string message,
            Autodesk.Revit.DB.ElementSet element_set)
        {
            // Initialize system, i.e. open cdb, copy dcp, and supply work instance
            DB.ICdb db = CDBaseIntegration.CheckAndUpdateActiveSdb(RevitDocument, false) ? DB.BrarerioDB.Instance(RevitDocument)?.Work : null;
            // db is null when the check/update fails or when no BrarerioDB instance exists for the
            // document. In both cases the command fails.
            if (db == null)
                return Autodesk.Revit.UI.Result.Failed;

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    #endregion
}
