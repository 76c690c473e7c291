/*
 * Turns the support relations of a building graph into analytical boundary conditions in Revit.
 * The command gets the initialized building manager and needs a graph with at least one node. It
 * uses the current selection, or asks the user to pick elements when nothing is selected, and asks
 * the graph for the support relations of those elements. In a single transaction, column targets
 * get a point condition at the start of their analytical curve. Wall targets get line conditions
 * on the outer surface edges that pass through the midpoint of a linear connector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BrareRio.Analysis
{
    [Transaction(TransactionMode.Manual)]
    public class CreateSubsystemSupports : AnalysisCommand
    {
        /// <summary>
        /// Returns Failed when the graph is unusable and Cancelled when no elements are chosen.
        /// Otherwise it returns Succeeded, even if no condition was created.
        /// </summary>
        protected override Result subExecute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            BuildingManager buildingManager = BuildingManager.GetInitializedInstance(this.RevitDocument);
            // The nested conditional gives 1 only when the manager, its graph and at least one
            // node all exist. A graph with zero nodes gives 0 and shows the alert.
            if ((buildingManager != null ? (buildingManager.BuildingGraph != null ? (buildingManager.BuildingGraph.CountNodes >= 1 ? 1 : 0) : 0) : 0) == 0)
            {
                MessageBox.error("FEAX_STR_BUILDING_MANAGER_FAILS_ALERT");
                return Result.Failed;
            }
            // A preselection is used as it is; picking is only offered when the selection is
            // empty.
            List<ElementId> elementIds = this.RevitUIDocument.Selection.GetElementIds().ToList<ElementId>();
            if (elementIds.Count == 0)
            {
                try
                {
                    elementIds = this.RevitUIDocument.Selection.PickObjects(ObjectType.Element, "Pick Elements").Select<Reference, ElementId>(e => e.ElementId).ToList<ElementId>();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // Pressing Escape during picking leaves the list empty, so the check below
                    // returns Cancelled.
                    elementIds.Clear();
                }
            }
            if (elementIds.Count == 0)
                return Result.Cancelled;
            List<BuildingGraph.Relation> supportRelations = buildingManager.BuildingGraph.SupportRelations(elementIds);
            using (Transaction transaction = new Transaction(this.RevitDocument))
            {
                // All conditions are created in one transaction. If an exception escapes before
                // Commit, disposing the uncommitted transaction rolls everything back.
                transaction.Start("Creating Support Conditions");
                Autodesk.Revit.Creation.Document create = this.RevitDocument.Create;
                foreach (BuildingGraph.Relation relation in supportRelations)
                {
                    // Targets whose element can't be found are skipped.
                    Element element = this.RevitDocument.GetElement(relation.Target.Member);
                    if (element != null)
                    {
                        // Only column and wall targets are handled; other member types create
                        // nothing.
                        if (relation.Target.MemberType == BuildingGraph.Node.MemberTypeEnum.Column)
                        {
                            if (element.GetAnalyticalModel() is AnalyticalModelColumn analyticalModelColumn)
                            {
                                AnalyticalModelSelector analyticalModelSelector = new AnalyticalModelSelector(analyticalModelColumn.GetCurve());
                                // Selects the start point of the column's analytical curve. The
                                // condition fixes the three translations and releases the three
                                // rotations, a pinned support.
                                analyticalModelSelector.CurveSelector = AnalyticalCurveSelector.StartPoint;
                                Reference reference = analyticalModelColumn.GetReference(analyticalModelSelector);
                                if (reference != null)
                                    create.NewPointBoundaryConditions(reference, TranslationRotationValue.Fixed, 0.0, TranslationRotationValue.Fixed, 0.0, TranslationRotationValue.Fixed, 0.0, TranslationRotationValue.Release, 0.0, TranslationRotationValue.Release, 0.0, TranslationRotationValue.Release, 0.0);
                            }
                        }
                        else if (relation.Target.MemberType == BuildingGraph.Node.MemberTypeEnum.Wall)
                        {
                            // If a relation has several linear connectors, the last one's midpoint
                            // wins, since each pass overwrites it. With none, the wall is skipped.
                            XYZ bearingMidpoint = null;
                            foreach (BuildingGraph.Connector connector in relation.Connectors)
                            {
                                if (connector is BuildingGraph.ConnectorLinear)
                                {
                                    BuildingGraph.ConnectorLinear connectorLinear = connector as BuildingGraph.ConnectorLinear;
                                    // With normalized parameters, 0.5 is the middle of the
                                    // connector curve.
                                    bearingMidpoint = connectorLinear.Geometry.Evaluate(0.5, true);
                                }
                            }
                            if (bearingMidpoint != null && element.GetAnalyticalModel() is AnalyticalModelSurface analyticalModelSurface)
                            {
                                // Only external loops are searched, so edges of openings never get
                                // a support.
                                IList<CurveLoop> loops = analyticalModelSurface.GetLoops(AnalyticalLoopType.External);

                                foreach (CurveLoop curveLoop in loops)
                                {
                                    foreach (Autodesk.Revit.DB.Curve curve in curveLoop)
                                    {
                                        double distance = curve.Distance(bearingMidpoint);
                                        // Distance is in Revit internal units (feet), so 1E-3 is
                                        // about 0.3 mm. Every outer boundary edge within that distance
                                        // of the bearing midpoint gets its own line support, so
                                        // two edges meeting at that point both receive one.
                                        if (distance < 1E-3)
                                        {
                                            AnalyticalModelSelector analyticalModelSelector = new AnalyticalModelSelector(curve);
                                            // Selects the whole boundary edge rather than one of
                                            // its end points.
                                            analyticalModelSelector.CurveSelector = AnalyticalCurveSelector.WholeCurve;
                                            Reference reference = analyticalModelSurface.GetReference(analyticalModelSelector);

                                            // The line condition fixes the three translations and
                                            // releases the single rotation it takes.
                                            if (reference != null)
                                                create.NewLineBoundaryConditions(reference, TranslationRotationValue.Fixed, 0.0, TranslationRotationValue.Fixed, 0.0, TranslationRotationValue.Fixed, 0.0, TranslationRotationValue.Release, 0.0);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                transaction.Commit();
            }
            // Succeeded is returned no matter how many conditions were added, including none.
            return Result.Succeeded;
        }
    }
}
