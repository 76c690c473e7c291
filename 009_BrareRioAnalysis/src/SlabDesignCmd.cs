/*
 * Runs a Revit command that either opens the slab design already assigned to the chosen floors or
 * creates a new slab design for them. It first checks the system path and the design database,
 * then may preselect the floor elements visible in the view. Next it turns the selection into
 * distinct Floor elements and looks up their design name. A name that is not empty leads to
 * editing that design. Otherwise a dialog view model is filled from the database, the load
 * combinations and the stored echo presets, and shown with a preview. After confirmation the
 * design is added and assigned inside one transaction group, and the calculation may start at
 * once.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis.UI;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Threading;
using BrareRio.UI;
using BrareRio.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrareRio.Analysis
{
    [Transaction(TransactionMode.Manual)]
    public class SlabDesignCmd : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            Document doc = cmdData.Application.ActiveUIDocument.Document;
            if (CheckAndNotify.IsInvalidPathName(BrareRio.Application.Instance.MainSystemPathName(doc)))
                return Result.Failed;

            var cdb_path = DesignDataSourcePath.CreateFromView(RevitDocument, RevitUIDocument.ActiveGraphicalView);
            if (!CDBaseIntegration.CheckUsabilityOfCdbNotifyUser(cdb_path.FullPath, null))
                return Result.Failed;

            var structure_category_filter = new LogicalOrFilter
            (
                new ElementCategoryFilter(BuiltInCategory.OST_Floors),
                new ElementCategoryFilter(BuiltInCategory.OST_FloorAnalytical)
            );

            List<ElementId> selected_element_ids = new FilteredElementCollector(doc, cmdData.Application.ActiveUIDocument.ActiveGraphicalView.Id)
                .WhereElementIsNotElementType()
                .WherePasses(structure_category_filter)
                .ToElementIds().ToList();

            // Exactly one floor or analytical floor in the view is enough to preselect it.
            bool selection_setup = selected_element_ids.Count == 1;

            // Two elements are preselected only when they are a floor and its own analytical
            // model, in either order.
            if (selected_element_ids.Count == 2)
            {
                Element first_element = doc.GetElement(selected_element_ids.First());
                if (first_element is AnalyticalModel analytical_model_of_floor)
                {
                    // The first element is the analytical model, so the second id must be the
                    // floor it belongs to.
                    selection_setup = analytical_model_of_floor.GetElementId() == selected_element_ids.ElementAt(1);
                }
                else
                {
                    // The first element is the floor, so the second id must be its analytical
                    // model.
                    selection_setup = first_element.GetAnalyticalModelId() == selected_element_ids.ElementAt(1);
                }
            }

            // The ids go into the active selection before the selected floors are read below.
            if (selection_setup)
                cmdData.Application.ActiveUIDocument.Selection.SetElementIds(selected_element_ids);

            List<Element> selected_elements = SelectionHelper.GetSelectedFloors(RevitUIDocument).Select((ElementId e_id) => RevitDocument.GetElement(e_id)).ToList();
            if (selected_elements.Count == 0)
                return Result.Cancelled;

            List<Floor> selected_floors = new List<Floor>();

            foreach (var element in selected_elements)
            {
                if (element is Floor first_floor)
                {
                    selected_floors.Add(first_floor); // Select floors if Floor element was selected
                }
                else if (element is AnalyticalModel floor_analytical_model)
                {
                    // The analytical model points back to its host element, which is added only if
                    // it is a Floor. Any other host is skipped.
                    ElementId associated_floor_id = (element as AnalyticalModel).GetElementId();
                    if (doc.GetElement(associated_floor_id) is Floor associated_floor)
                    {
                        selected_floors.Add(associated_floor); // Or floors of selected analytical models
                    }
                }
            }

            // For example, selecting a floor and its analytical model gives the same Floor twice,
            // and one entry remains.
            selected_floors = selected_floors.Distinct(new FloorEqualityComparer()).ToList(); // Get rid of doubled up floors.
            // This prevents e.g. one analytical floor and the encapsulating Floor Element to be both included as members in the design.

            if (selected_floors.Count == 0)
                return Result.Cancelled;

            string design_name = AnalysisDesignWorkflow.GetDesignName(doc, selected_floors.Select(f => f.GetAnalyticalModelId()));
            // A null name with the warning answered true stops the command. If the warning returns
            // false, the null name falls through to creating a new design.
            if (design_name == null && MessageBox.warning("WARNING_SLABS_WITH_DIFFERENT_DESIGNS_SELECTED"))
                return Result.Failed;

            SlabDesignItem design = null;

            if (!string.IsNullOrEmpty(design_name))
            {
                // The first design whose name matches exactly is taken, using a case-sensitive,
                // culture-sensitive comparison.
                design = AnalysisDesignManager.Instance
                    .GetTypedDesignItems<SlabDesignItem>()
                    .FirstOrDefault(i => string.Compare(i.Name, design_name) == 0);

                if (CheckAndNotify.IsNull(design, "Slab is assigned to a unknown design!"))
                    return Result.Failed;

                // An existing design is only edited and the command ends here, so none of the
                // setup below runs.
                AnalysisDesignWorkflow.EditSlabDesign(cmdData.Application, design);
                return Result.Succeeded;
            }

            // From here on a new design is built. Its source database is set again after the
            // dialog closes.
            design = new SlabDesignItem
            {
                SourceDatabase = cdb_path.TaggedRelativePath
            };

            var dlg_data = design.CreateViewModel();
            dlg_data.SourceModel = cdb_path.GetSourceDesignation();
            dlg_data.SourceCdbPath = cdb_path.FullPath;
            dlg_data.DesignName = AnalysisDesignUtil.CreateDesignNameProposal<SlabDesignItem>();

            var slabDesignCabinets = AnalysisDesignManager.Instance.DesignCabinet?.FirstOrDefault(d => d.Category == DesignCategory.Slab);
            // KnownDesigns is filled only when a slab cabinet exists and has members. Otherwise
            // the view model keeps its own default.
            if (slabDesignCabinets != null && slabDesignCabinets.Members.Count > 0)
                dlg_data.KnownDesigns = slabDesignCabinets.Members.Select(des => des.Name).ToArray();

            using (var cdb = new FileCdb())
            {
                // The readable design code name is set only if the database opens without error.
                if (cdb.open(cdb_path.FullPath) == CdbError.OK)
                {
                    var deco = DesignCodeProvider.Create(cdb);
                    dlg_data.DesignCodeName = deco.ReadableName;
                }
            }

            // Each member stores the floor's integer id together with a follower name built from
            // the floor.
            dlg_data.Members = selected_floors.Select(f => new SlabDesignDlgData.MemberData { Name = AnalysisDesignWorkflow.CreateDesignFollowerName(f, false), Id = f.Id.IntegerValue }).ToList();

            RevitLoadCombinationAgent revitLoadCombinationAgent = new RevitLoadCombinationAgent(doc);
            revitLoadCombinationAgent.Combinations.ForEach(c => {
                dlg_data.RevitCombinations.Add(c);
            });
            // Revit combinations are turned on by default only when the document has at least one.
            dlg_data.UseRevitCombinations = dlg_data.RevitCombinations.Count != 0;

            dlg_data.EchoPresets = StorableDataHelper<SlabDesignEchoSet>.Read(doc).Select(p => p.Name).ToList();
            // If no echo presets are stored yet, the default presets are written to the document
            // and their names are offered instead.
            if ((dlg_data.EchoPresets?.Count ?? 0) == 0)
            {
                StorableDataHelper<SlabDesignEchoSet>.Write(doc, SlabDesignEchoSet.CreateDefaultPresets());
                dlg_data.EchoPresets = SlabDesignEchoSet.GetDefaultPresetNames_();
            }

            // This is the first preset, or null when the list is empty.
            dlg_data.UtilizedEchoSet = dlg_data.EchoPresets.FirstOrDefault();

            DocumentUnitHelper.Instance.Initialize(RevitDocument);
            // The shared unit helper hands symbol creation, value formatting and parsing to the
            // document unit helper that was just initialized with this document.
            UnitHelper.Instance.UnitSymbolProvider = new UnitHelper.UnitSymbolCreator(DocumentUnitHelper.Instance.UnitSymbolCreator);
            UnitHelper.Instance.ValueStringProvider = new UnitHelper.ValueStringFormatter(DocumentUnitHelper.Instance.ValueStringFormatter);
            UnitHelper.Instance.ValueStringParser = new UnitHelper.ValueStringParserFunction(DocumentUnitHelper.Instance.ValueStringParser);

            try
            {
                cmdData.Application.ActiveUIDocument.Selection.SetElementIds(new List<ElementId>()); // Reset the selection hierarchy -> Enable overriding design assignemnt for elements
                // BeginEdit is paired with EndEdit only on the confirmed path. Dispose in the
                // finally block runs in every case.
                revitLoadCombinationAgent.BeginEdit();
                bool dlg_proceed = false;
                // The preview and the dialog are both disposed before the result is processed.
                using (SlabDesignPreviewControl preview = SlabDesignPreviewControl.Create(cmdData.Application.ActiveUIDocument, selected_floors))
                {
                    using (SlabDesignDlg dlg = new SlabDesignDlg(dlg_data, preview))
                    {
                        RevitProcess.instance().setMainWindowAsOwner(dlg);
                        WindowPlacingManager.Instance.Manage(dlg);
                        // ShowDialog returns a nullable bool, and only true counts as
                        // confirmation. False or null is handled like a cancel.
                        dlg_proceed = dlg.ShowDialog() == true;
                    }
                }
                if (dlg_proceed)
                {
                    design.UpdateFromViewModel(dlg_data);
                    // Combinations left out in the dialog become the design's black list, taken
                    // against the agent's edited combinations.
                    design.RevitLoadCombinationBlackList.AddRange(revitLoadCombinationAgent.CreateBlackList(dlg_data.RevitCombinations));
                    design.SourceDatabase = cdb_path.TaggedRelativePath;
                    design.CalculationOutputPath = AnalysisDesignUtil.DesignSubdirectoryPath(doc, DesignCategory.Slab);

                    bool success = false;
                    // The group merges adding the design and assigning it into one undo step. A
                    // rollback discards both.
                    using (TransactionGroup tsaction = new TransactionGroup(RevitDocument))
                    {
                        if (tsaction.Start("Create Slab Design") == TransactionStatus.Started)
                        {
                            success = AnalysisDesignManager.Instance.Add(design);

                            var ids = selected_floors.Select(f => f.GetAnalyticalModelId()).ToList();
                            // Assignment is tried only after the design was added. Both use the
                            // design's name.
                            if (success)
                                success = AnalysisDesignWorkflow.AssignDesignToElements<SlabDesignItem>(RevitDocument, design.Name, ids);

                            if (success)
                                tsaction.Assimilate();
                            else
                                tsaction.RollBack();
                        }
                    }

                    revitLoadCombinationAgent.EndEdit();

                    // A failed add or assignment returns Cancelled, not Failed.
                    if (!success)
                        return Result.Cancelled;

                    AnalysisDesignBrowser.Instance.Show();
                    AnalysisDesignManager.Instance.SelectDesignItem(design.Name);

                    if (dlg_data.DialogLogic.ProcessImmediately)
                    {
                        // The calculation starts only when the dialog asked for immediate
                        // processing.
                        AnalysisDesignWorkflow.StartSlabDesignCalculation(RevitDocument, design);

                        // Move BrareRio Analysis Task Monitor in Foreground
                        Task move_task_manager_task = Task.Run(async () =>
                        {
                            // This task is not awaited, so the command returns while it runs. The
                            // 500 ms delay gives the task monitor window time to appear before it
                            // is moved in front.
                            await Task.Delay(500);
                            
                            WindowsHelper.MoveInFront(LocalResources.Instance.GetString("ANALYSIS_TASK_MON_DLG_TITLE"));
                            AnalysisTaskManager.Instance.DisplayTasks();
                        });
                        
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception is reported through the assert helper and ends the command as
                // Failed.
                Debug.rvt_assert(false, ex.Message);
                return Result.Failed;
            }
            finally
            {
                revitLoadCombinationAgent?.Dispose();
            }

            // Reached both after confirmation and after the dialog is closed without confirming.
            return Result.Succeeded;
        }
    }
}
