// The beam design steps of AnalysisDesignWorkflow (missing from the repo): written from their callers
// BeamDesignCmd and the design browser's action table (DesignActionDictionary).
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Data.Info;
using BrareRio.Analysis.UI;
using BrareRio.DB;
using BrareRio.Threading;
using BrareRio.WPF;
using static BrareRio.Analysis.BuildingGraph;

namespace BrareRio.Analysis
{
    public static partial class AnalysisDesignWorkflow
    {
        /// <summary>
        /// The girders of the building graph among the selected (or picked) beams, in their order
        /// along the beam chain. Empty when none is selected.
        /// </summary>
        public static List<Node> SelectBeamsForDesign(UIApplication app, BuildingManager building_mgr)
        {
            List<ElementId> ids = SelectionHelper.GetSelectedBeams(app.ActiveUIDocument);
            if (ids.Count == 0 || building_mgr?.BuildingGraph == null)
                return new List<Node>();
            var nodes = building_mgr.BuildingGraph.FindNodes(ids).Where(n => n != null && n.MemberType == Node.MemberTypeEnum.Girder).ToList();
            return BeamDesignBusiness.SortAlongBeam(app.ActiveUIDocument.Document, nodes);
        }

        /// <summary>
        /// The combinations of the system's database: its load cases that are combinations, by
        /// number, action type and formula (their designation). The keys name the members the
        /// combinations are for; the database holds them for all members alike.
        /// </summary>
        public static void SetCombinations(ICdb cdb, List<string> keys, List<DesignCombination> combinations)
        {
            foreach (LoadCase lc in BuildingManagerCdb.getLoadCaseInformation(cdb).Where(l => l.Type == LoadCase.TypeEnum.Combination))
                combinations.Add(CreateDesignCombination(lc.Id, lc.Action, lc.Name));
        }

        /// <summary>
        /// The building graph nodes of the beams that follow the design (its followers are the
        /// beams' analytical models), in their order along the beam.
        /// </summary>
        public static List<Node> GetBeamDesignNodes(Document doc, BeamDesignItem design)
        {
            var graph = BuildingManager.GetInitializedInstance(doc)?.BuildingGraph;
            if (graph == null)
                return new List<Node>();
            var ids = design.Followers
                .Select(f => doc.GetElement(f.UniqueId))
                .Select(e => e is Autodesk.Revit.DB.Structure.AnalyticalModel am ? am.GetElementId() : e?.Id)
                .Where(id => id != null).ToList();
            return BeamDesignBusiness.SortAlongBeam(doc, graph.FindNodes(ids).Where(n => n != null).ToList());
        }

        /// <summary>The design browser's calculate action for a beam design.</summary>
        public static void CalculateBeamDesign(UIApplication app, object data)
        {
            if (!(data is BeamDesignItem design))
                return;
            Document doc = app.ActiveUIDocument.Document;
            DesignDataSourcePath cdb_path = DesignDataSourcePath.CreateFromDesignItem(doc, design);
            string dir = string.IsNullOrEmpty(design.CalculationOutputPath)
                ? AnalysisDesignUtil.DesignSubdirectoryPath(doc, DesignCategory.Beam)
                : design.CalculationOutputPath;
            using (var cdb = new FileCdb())
            {
                if (cdb_path == null || cdb.open(cdb_path.FullPath) != CdbError.SUCCESS)
                    return;
                BeamDesignCalculation.StartBeamCalculation(doc, new BrarerioSystem(cdb), dir, GetBeamDesignNodes(doc, design), design);
            }
        }

        /// <summary>
        /// Opens the beam design dialog on an existing design; on OK the design takes the
        /// dialog's settings, is marked out of date when it was calculated, and is calculated at
        /// once when the dialog asks for it.
        /// </summary>
        public static void EditBeamDesign(UIApplication app, object data)
        {
            if (!(data is BeamDesignItem design))
                return;
            Document doc = app.ActiveUIDocument.Document;

            var dlg_data = new BeamDesignDlgData
            {
                Name = design.Name,
                NameIsReadonly = true,
                LevelName = design.LevelName,
                LevelElevation = design.LevelElevation,
                UseRevitCombinations = design.UseRevitDefinedLoadCombinations,
                UtilizedEchoSet = design.UtilizedEchoSet,
                SourceModel = DesignDataSourcePath.CreateFromDesignItem(doc, design)?.GetSourceDesignation() ?? string.Empty,
                KnownDesigns = AnalysisDesignManager.Instance.GetTypedDesignItems<BeamDesignItem>().Select(d => d.Name).Where(n => n != design.Name).ToArray(),
            };
            dlg_data.EchoPresets = BrareRio.DBUtils.StorableDataHelper<BeamDesignEchoSet>.Read(doc).Select(p => p.Name).ToList();
            if (dlg_data.EchoPresets.Count == 0)
                dlg_data.EchoPresets = BeamDesignEchoSet.GetDefaultPresetNames_();
            dlg_data.Ctrl.Smoothing = design.CtrlData.smoo;
            dlg_data.Ctrl.Deflection = design.CtrlData.defl;
            dlg_data.Ctrl.AxialForces = design.CtrlData.axia;
            dlg_data.Ctrl.NetCrossSection = design.CtrlData.nett;
            dlg_data.Ctrl.VariableStrutAngle = design.DesiDataWeb.teta_var;
            dlg_data.Ctrl.StrutAngle = design.DesiDataWeb.teta;
            dlg_data.Ctrl.RedistBendingMoments = design.RedistAllBendingMoments;
            dlg_data.Ctrl.RedistBendingMomentsRatio = design.RedistBendingMomentsRatio;
            dlg_data.Defl.AnalysisRequest = design.DeflectionAnalysisRequest;
            dlg_data.Crck.AnalysisRequest = design.CrackWidthAnalysisRequest > 0;
            dlg_data.Crck.CrackWidth = design.CrckData.wk;
            dlg_data.Crck.TensileStrengthConcrete = design.CrckData.fcte;

            using (var agent = new RevitLoadCombinationAgent(doc))
            {
                agent.Deselect(design.RevitLoadCombinationBlackList);
                dlg_data.RevitCombinations.AddRange(agent.Combinations);

                bool proceed;
                using (var dlg = new BeamDesignDlg(dlg_data, new BeamDesignDataModelBusiness(doc, GetBeamDesignNodes(doc, design)), null))
                {
                    RevitProcess.instance().setMainWindowAsOwner(dlg);
                    WindowPlacingManager.Instance.Manage(dlg);
                    proceed = dlg.ShowDialog() == true;
                }
                if (!proceed)
                    return;

                design.CtrlData = new Beam.CTRL(dlg_data.Ctrl);
                design.DesiDataWeb = new Beam.DESI(dlg_data.Ctrl);
                design.RedistAllBendingMoments = dlg_data.Ctrl.RedistBendingMoments;
                design.RedistBendingMomentsRatio = dlg_data.Ctrl.RedistBendingMomentsRatio;
                design.DeflectionAnalysisRequest = dlg_data.Defl.AnalysisRequest;
                design.CrackWidthAnalysisRequest = dlg_data.Crck.AnalysisRequest ? 1 : 0;
                design.CrckData.Set(dlg_data.Crck);
                design.UtilizedEchoSet = dlg_data.UtilizedEchoSet;
                design.UseRevitDefinedLoadCombinations = dlg_data.UseRevitCombinations;
                design.RevitLoadCombinationBlackList.Clear();
                design.RevitLoadCombinationBlackList.AddRange(agent.CreateBlackList(dlg_data.RevitCombinations));
                if (design.CalculationState == DesignCalculationState.Calculated)
                    design.CalculationState = DesignCalculationState.CalculationOutOfDate;
                StoreAnalysisDesignManagerData(doc);
            }

            if (dlg_data.DialogLogic.ProcessImmediately)
                CalculateBeamDesign(app, design);
        }

        /// <summary>Selects the structural framing elements whose analytical models carry no design.</summary>
        public static void SelectBeamsWithoutDesign(UIApplication app, object data)
        {
            UIDocument uiDoc = app.ActiveUIDocument;
            uiDoc.Selection.SetElementIds(ElementsByDesign(uiDoc.Document, BuiltInCategory.OST_StructuralFraming, string.IsNullOrEmpty).Select(e => e.Id).ToList());
        }
    }
}
