/*
 * Transfers the support reactions of the next upper FEA subsystem onto the subsystem shown in the
 * active view, as native Revit point and line loads. It reads the upper subsystem's standard load
 * cases and global support forces from its result database, then groups them by action (nature)
 * into dialog rows that carry a count and a summed vertical force. Settings restored from the view
 * fill these rows before the dialog is shown. Three transactions then run in order: the first
 * creates or maps target load cases into subsystemLoadCaseMap, the second creates loads from the
 * exportables built with that map, and the third stores the dialog settings back on the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Export;
using BrareRio.Threading;
using BrareRio.Utils;
using Math = System.Math;
using static BrareRio.Analysis.Export.ExportManager;
using static BrareRio.Debug;
using static BrareRio.Utils.Units;
using ElbenorApplication = BrareRio.Application;

namespace BrareRio.Analysis
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CreateTransferLoads : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            var buildingManager = BuildingManager.GetInitializedInstance(RevitDocument);
            var buildingGraph = buildingManager?.BuildingGraph;
            // Fails when there is no manager, no graph, or a graph with zero nodes.
            if ((buildingGraph?.CountNodes ?? 0) < 1) {
                MessageBox.error("FEAX_STR_BUILDING_MANAGER_FAILS_ALERT");
                return Result.Failed;
            }

            // current uidoc and view
            var uidoc = cmdData.Application.ActiveUIDocument;
            var view = uidoc.ActiveGraphicalView;
            if (view == null) {
                return Result.Failed;
            }

            // get the transform to make coordinates in cdb file relative
            InitializeConverterFromSdb(RevitDocument);

            // collect containment graph and check if current view is a FEA subsystem
            var subsystemManager = new FEASubsystemManager(RevitDocument, buildingGraph);
            subsystemManager.CollectSubsystemsFromViews();
            var thisSubsystem = subsystemManager.GetSubsystemOfView(view.Id);
            if (thisSubsystem == null) {
                MessageBox.warning(LocalResources.Instance.GetString("WARNING_NOT_A_SUBSYSTEM_VIEW"));
                return Result.Failed;
            }

            var upperSubsystem = subsystemManager.GetNextUpperSubsystem(thisSubsystem);
            if (upperSubsystem == null) {
                MessageBox.warning(LocalResources.Instance.GetString("WARNING_NO_UPPER_SUBSYSTEM_FOUND"));
                return Result.Failed;
            }

            // collect the load cases of the document by number
            var filteredElementCollector = new FilteredElementCollector(RevitDocument).OfClass(typeof(LoadCase));
            // Keyed by load case number; ToDictionary throws if two Revit load cases share a
            // number.
            var revitOwnerLoadCases = filteredElementCollector.Select(e => e as LoadCase).ToDictionary(lc => lc.Number);

            // initialize the dialog data
            var dialogData = CreateTransferLoadsDlgData.DeserializeFromView(view);
            // Null means no settings were stored on this view; firstRunTime later limits the
            // IgnoreNature default to that case, so choices from earlier runs are kept.
            var firstRunTime = dialogData == null;
            if (firstRunTime) {
                dialogData = new CreateTransferLoadsDlgData();
            }

            dialogData.CurrentSubsystemName = thisSubsystem.Name;
            // The source list is rebuilt so that it names only the current upper subsystem.
            dialogData.SourceSubsystems.Clear();
            dialogData.SourceSubsystems.Add(upperSubsystem.Name);

            List<Data.Info.LoadCase> subsystemLcInfo = null;
            List<Data.SupportForce> subsystemSupportForces = null;
            var rootPathname = ElbenorApplication.Instance.MainSystemPathName(RevitDocument);
            if (CheckAndNotify.IsInvalidPathName(rootPathname)) {
                return Result.Failed;
            }

            // Example: a main system "folder\model.cdb" gives "folder\model_subsystems\", to which
            // the upper subsystem name is appended when opening.
            var subsystemFirstLevelDirectory = $"{System.IO.Path.GetDirectoryName(rootPathname)}\\{System.IO.Path.GetFileNameWithoutExtension(rootPathname)}_subsystems\\";
            DB.FileCdb dbLast = null;
            try {
                dbLast = new DB.FileCdb();
                // If open does not return SucCdbOk, both lists stay null and the check after the
                // try block reports missing results.
                if (dbLast.open($"{subsystemFirstLevelDirectory}{upperSubsystem.Name}") == DB.CdbError.SucCdbOk) {
                    var model = new Data.AnalysisModel(dbLast.Index);

                    // With no known transform, identity keeps results in the database's own
                    // coordinates.
                    var converter = SystemConverter.TransformFromCdb ?? Transform.Identity;
                    model.SetTransformation(
                        new[] { converter.BasisX.X, converter.BasisX.Y, converter.BasisX.Z },
                        new[] { converter.BasisY.X, converter.BasisY.Y, converter.BasisY.Z },
                        new[] { converter.BasisZ.X, converter.BasisZ.Y, converter.BasisZ.Z },
                        new[] { converter.Origin.X, converter.Origin.Y, converter.Origin.Z });

                    var result = model.Result;

                    // Only load cases whose design target and type are both Standard are used;
                    // their support forces are fetched in global axes and sorted by load case id.
                    subsystemLcInfo = result.GetLoadCases().Where(li => li.DesignTarget == Data.Info.LoadCase.DesignTargetEnum.Standard
                                                              && li.Type == Data.Info.LoadCase.TypeEnum.Standard).ToList();
                    subsystemSupportForces = result.GetSupportForces(subsystemLcInfo.Select(li => li.Id), Data.ForceType.Global).
                                                            OrderBy(fi => fi.LoadCaseId).ToList();
                }
            }
            catch (Exception) {
                MessageBox.warning(
                    string.Format(
                        LocalResources.Instance.GetString("WARNING_NO_RESULTS_FOR_UPPER_SUBSYSTEM"), upperSubsystem.Name));
                return Result.Failed;
            }
            finally {
                dbLast?.Dispose();
            }

            if (subsystemLcInfo == null ||
                subsystemSupportForces == null ||
                subsystemSupportForces.Count == 0) {
                MessageBox.warning(
                    string.Format(
                        LocalResources.Instance.GetString("WARNING_NO_RESULTS_FOR_UPPER_SUBSYSTEM"), upperSubsystem.Name));
                return Result.Failed;
            }

            // prepare data for dialog
            dialogData.LoadNatures.ForEach(it => { it._count = 0; });
            // Keyed by nature id, so duplicate ids in restored settings would make ToDictionary
            // throw.
            var loadNaturesDict = dialogData.LoadNatures.ToDictionary(ni => ni.NatureId);
            // Each load case with at least one support force adds one to its nature's count; a
            // nature seen for the first time gets a new row with default settings (KeepNumbers,
            // value 0).
            foreach (var li in subsystemLcInfo) {
                var fi = subsystemSupportForces.FirstOrDefault(f => f.LoadCaseId == li.Id);
                if (fi != null) {
                    // the load case has support forces
                    if (!loadNaturesDict.ContainsKey(li.Action)) {
                        loadNaturesDict.Add(li.Action, new CreateTransferLoadDlgLoadNature { _natureId = li.Action });
                    }

                    loadNaturesDict[li.Action]._count++;
                }

            }

            // The first load case with a dead load factor above 0.001 in magnitude becomes the
            // self-weight case of its nature, when that nature is listed.
            var deadLoadNature = subsystemLcInfo.FirstOrDefault(lc => Math.Abs(lc.FactorDeadLoad) > 0.001);
            if (deadLoadNature != null && loadNaturesDict.ContainsKey(deadLoadNature.Action)) {
                loadNaturesDict[deadLoadNature.Action].LcSelfWeightWallColumns = deadLoadNature.Id;
            }

            // Sums PZ of every support force per nature; for example, forces of -10 and -15 in
            // nature G give -25. Every force id is in actionsPerIds because the forces were
            // fetched for exactly these load case ids.
            loadNaturesDict.ForEach(it => it.Value._sumVerticalLoads = 0.0);
            var actionsPerIds = subsystemLcInfo.ToDictionary(key => key.Id, e => e.Action);
            foreach (var fi in subsystemSupportForces) {
                var lcNature = actionsPerIds[fi.LoadCaseId];
                if (loadNaturesDict.ContainsKey(lcNature)) {
                    loadNaturesDict[lcNature]._sumVerticalLoads += fi.PZ;
                }
            }

            // Rows with a zero count are dropped, so natures absent from the current upper results
            // disappear from both the dialog and the saved settings.
            dialogData.LoadNatures = loadNaturesDict.Values.
                                    Where(it => it._count > 0).
                                    ToList();

            // Starts at the hundred above the highest existing number: a maximum of 205 gives 300.
            // Rows without a number receive 300, 400 and so on, and the counter advances for every
            // row, even one that keeps its stored number.
            var load_case_number = (revitOwnerLoadCases.Keys.Max() / 100 + 1) * 100;
            foreach (var ni in dialogData.LoadNatures) {
                if (ni._loadCaseNumber == 0) {
                    ni._loadCaseNumber = load_case_number;
                }

                load_case_number += 100;
                if (firstRunTime) {
                    if (string.IsNullOrWhiteSpace(ni._natureId)) {
                        ni.MapNatureSettingsAsIndex = (int)CreateTransferLoadDlgLoadNature.MapNatureSettingsEnum.IgnoreNature;
                    }
                }
            }

            // show dialog to ask for target load case numbers for each nature
            DocumentUnitHelper.DockDocument(RevitDocument);
            var window = new CreateTransferLoadsDlg(dialogData);
            RevitProcess.instance().setMainWindowAsOwner(window);
            WPF.WindowPlacingManager.Instance.Manage(window, cmdData.Application.MainWindowExtents.Left, cmdData.Application.MainWindowExtents.Top);
            // When AQS.IsAQS is set, the dialog is not shown and the command continues with the
            // prepared data.
            if (!AQS.IsAQS && window.ShowDialog() == false) {
                return Result.Cancelled;
            }

            // create loadcases for the current subsystem if not existing
            var subsystemLoadCaseMap = new Dictionary<int, int>();
            using (var transaction = new Transaction(RevitDocument)) {
                transaction.Start("Creating Subsystem Loadcases");
                ProjectParameterFactory.CreateLoadHostingSubsystemParameter(RevitDocument);
                if (dialogData.DeleteExistingSubsystemLoads) {
                    // gather all possible loads
                    var loadBaseCollector = new FilteredElementCollector(RevitDocument, view.Id).OfClass(typeof(LoadBase));
                    var ownersPerLoadSubsystem =
                                            loadBaseCollector
                                            .Where(ld => (ld.get_Parameter(SharedParameter.getParameterGUID(SharedParameter.Parameter.BrareRio_LoadHostingSubsystem)) is Parameter p) && p.HasValue)
                                            .Select(e => e.Id)
                                            .ToList();

                    if (ownersPerLoadSubsystem.Count() > 0) {
                        RevitDocument.Delete(ownersPerLoadSubsystem);
                    }
                }

                foreach (var li in subsystemLcInfo) {
                    // A source load case id must exist as a Revit load case number, because that
                    // case serves as the template for nature and subcategory; missing ones are
                    // logged and skipped, leaving no mapping.
                    if (!revitOwnerLoadCases.ContainsKey(li.Id)) {
                        string error = "Loadcase with id = " + li.Id + " not defined in Revit";
                        rvt_assert(false, error);
                        ElbenorApplication.Instance.logError(error);
                        continue;
                    }

                    var revitLoadcaseTemplate = revitOwnerLoadCases[li.Id];
                    var ni = dialogData.LoadNatures.FirstOrDefault(nature => nature.NatureId == li.Action);
                    if (ni != null) {
                        // Under MapNumbers the target case is created once and then added to the
                        // dictionary, so later source cases of the same nature reuse it; for
                        // example, ids 1 and 2 of nature G both map to 300. KeepNumbers maps an id
                        // to itself, while IgnoreNature, or a nature with no row, leaves no entry.
                        if (ni.MapNatureSettings == CreateTransferLoadDlgLoadNature.MapNatureSettingsEnum.MapNumbers && ni.LoadCaseNumber > 0) {
                            // a target number is set, maybe we need a new load case in the document
                            if (!revitOwnerLoadCases.ContainsKey(ni.LoadCaseNumber)) {
                                // LoadCaseName already returns "LC_n" when empty; this fallback
                                // also covers a name that is only whitespace.
                                var lc_name = string.IsNullOrWhiteSpace(ni.LoadCaseName) ? $"LC_{ni.LoadCaseNumber}" : ni.LoadCaseName;
                                LoadCase transferLC = LoadCase.Create(RevitDocument, lc_name, revitLoadcaseTemplate.NatureId, revitLoadcaseTemplate.SubcategoryId);
                                transferLC.Number = ni.LoadCaseNumber;
                                revitOwnerLoadCases.Add(transferLC.Number, transferLC);
                            }

                            // map the eval number to an actual loadcase number
                            subsystemLoadCaseMap[li.Id] = ni.LoadCaseNumber;
                        } else if (ni.MapNatureSettings == CreateTransferLoadDlgLoadNature.MapNatureSettingsEnum.KeepNumbers) {
                            // use the eval numbers as loadcase numbers
                            subsystemLoadCaseMap[li.Id] = li.Id;
                        }
                    }
                }

                transaction.Commit();
            }

            // Uses the self-weight case of the first row that considers one, or 0 when none does.
            int lcWallColumn = dialogData.LoadNatures.FirstOrDefault(li => li.ConsiderLcSelfWeightWallColumns)?.LcSelfWeightWallColumns ?? 0;
            var factory = new LoadTransferExportablesFactory(RevitDocument, buildingGraph, SystemConverter);
            var exportables = factory.CreateExportables(upperSubsystem, thisSubsystem, subsystemSupportForces, lcWallColumn, subsystemLoadCaseMap);

            // With nothing to create the command returns early, so the settings transaction below
            // does not run.
            if (exportables.Count == 0) {
                return Result.Succeeded;
            }

            // create revit native loads
            using (var transaction = new Transaction(RevitDocument)) {
                transaction.Start("Creating Subsystem Loads");
                // Factors convert values given in kN and kN/m into Revit internal units.
                var factorForce = toInternal(1.0, UnitTypeId.Kilonewtons);
                var factorLineForce = toInternal(1.0, UnitTypeId.KilonewtonsPerMeter);
                foreach (var exportable in exportables) {
                    switch (exportable) {
                        case SubsystemActingPointLoad pointLoad: {
                            // Creates the point load with zero moment and no host.
                            var force = pointLoad.Force * factorForce;
                            var moment = XYZ.Zero;
                            var revitLoad = Autodesk.Revit.DB.Structure.PointLoad.Create(RevitDocument, pointLoad.Location, force, moment, null, null);
                            // Each load is tagged with its load case and the current subsystem
                            // name; the name makes it eligible for deletion by later runs that set
                            // DeleteExistingSubsystemLoads.
                            Parameter p = revitLoad.get_Parameter(BuiltInParameter.LOAD_CASE_ID);
                            p?.Set(pointLoad.LoadCase.Id);
                            p = revitLoad.get_Parameter(SharedParameter.getParameterGUID(SharedParameter.Parameter.BrareRio_LoadHostingSubsystem));
                            p?.Set(dialogData.CurrentSubsystemName);
                            break;
                        }
                        case SubsystemActingLineLoad lineLoad: {
                            var start = lineLoad.Curve.GetEndPoint(0);
                            var end = lineLoad.Curve.GetEndPoint(1);
                            // A varying load becomes a uniform load of the mean force; for
                            // example, a start of (0,0,-10) and an end of (0,0,-20) give (0,0,-15)
                            // kN/m.
                            var force = 0.5 * (lineLoad.ForceStart + lineLoad.ForceEnd) * factorLineForce;
                            var moment = XYZ.Zero;

                            var revitLoad = Autodesk.Revit.DB.Structure.LineLoad.Create(RevitDocument, start, end, force, moment, null, null);
                            Parameter p = revitLoad.get_Parameter(BuiltInParameter.LOAD_CASE_ID);
                            p?.Set(lineLoad.LoadCase.Id);
                            p = revitLoad.get_Parameter(SharedParameter.getParameterGUID(SharedParameter.Parameter.BrareRio_LoadHostingSubsystem));
                            p?.Set(dialogData.CurrentSubsystemName);
                            break;
                        }
                    }
                }

                transaction.Commit();
            }

            using (var transaction = new Transaction(RevitDocument)) {
                transaction.Start("Store Dialog Settings");
                // Settings are saved on the view in their own transaction, so the next run can
                // restore them through DeserializeFromView.
                dialogData.SerializeToView(view);
                transaction.Commit();
            }

            return Result.Succeeded;
        }
    }
}
