// The slab design steps of AnalysisDesignWorkflow (missing from the repo): written from their callers
// SlabDesignCmd and the design browser's action table (DesignActionDictionary).
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Threading;
using BrareRio.WPF;

namespace BrareRio.Analysis
{
    public static partial class AnalysisDesignWorkflow
    {
        /// <summary>
        /// Writes the slab design's input (slab_&lt;name&gt;.dat) into the design's output
        /// directory and queues its calculation with the task manager. Nothing is started when the
        /// source database has no analysis results, the design's load combinations do not suffice
        /// or the input cannot be written. True when the calculation was queued.
        /// </summary>
        public static bool StartSlabDesignCalculation(Document doc, SlabDesignItem design)
        {
            if (doc == null || design == null)
                return false;

            DesignDataSourcePath cdb_info = DesignDataSourcePath.CreateFromDesignItem(doc, design);
            if (!CDBaseIntegration.CheckCdbContainsAnalysisResults(cdb_info.FullPath))
                return false;

            if (!design.IsValidForCalculation(doc))
            {
                MessageBox.warning("WARNING_INVALID_LOAD_COMBINATION_SELECTION");
                return false;
            }

            string workingDirectory = string.IsNullOrEmpty(design.CalculationOutputPath)
                ? AnalysisDesignUtil.DesignSubdirectoryPath(doc, DesignCategory.Slab)
                : design.CalculationOutputPath;
            if (string.IsNullOrEmpty(workingDirectory))
                return false;
            Directory.CreateDirectory(workingDirectory);

            var writer = new SlabDesignDatWriter(doc, cdb_info.FullPath, design, workingDirectory);
            if (!writer.CreateCalculationFile())
                return false;

            bool scheduled = BeamDesignCalculation.ScheduleCalculation(doc.Title, writer.GetDatFilePath(), design.Handle.ToString(), string.Empty,
                () => new SlabDesignDatWriter(doc, cdb_info.FullPath, design, workingDirectory).CreateCalculationFile());
            if (scheduled)
                AnalysisTaskManager.Instance.StartWaitingTasks();
            return scheduled;
        }

        /// <summary>The design browser's calculate action for a slab design.</summary>
        public static void CalculateSlabDesign(UIApplication app, object data)
        {
            if (data is SlabDesignItem design)
                StartSlabDesignCalculation(app.ActiveUIDocument.Document, design);
        }

        /// <summary>
        /// Opens the slab design dialog on an existing design; on OK the design takes the dialog's
        /// values, is marked out of date when it was calculated, and is calculated at once when
        /// the dialog asks for it.
        /// </summary>
        public static void EditSlabDesign(UIApplication app, object data)
        {
            if (!(data is SlabDesignItem design))
                return;
            Document doc = app.ActiveUIDocument.Document;

            SlabDesignDlgData dlg_data = design.CreateViewModel();
            DesignDataSourcePath cdb_path = DesignDataSourcePath.CreateFromDesignItem(doc, design);
            dlg_data.SourceModel = cdb_path.GetSourceDesignation();
            dlg_data.SourceCdbPath = cdb_path.FullPath;
            dlg_data.KnownDesigns = AnalysisDesignManager.Instance.GetTypedDesignItems<SlabDesignItem>().Select(d => d.Name).Where(n => n != design.Name).ToArray();
            dlg_data.EchoPresets = BrareRio.DBUtils.StorableDataHelper<SlabDesignEchoSet>.Read(doc).Select(p => p.Name).ToList();
            if (dlg_data.EchoPresets.Count == 0)
                dlg_data.EchoPresets = SlabDesignEchoSet.GetDefaultPresetNames_();
            dlg_data.UtilizedEchoSet = design.UtilizedEchoSet;
            using (var cdb = new BrareRio.DB.FileCdb())
            {
                if (cdb.open(cdb_path.FullPath) == BrareRio.DB.CdbError.OK)
                    dlg_data.DesignCodeName = BrareRio.DB.DesignCodeProvider.Create(cdb).ReadableName;
            }

            var floors = design.Followers
                .Select(f => doc.GetElement(f.UniqueId) as Autodesk.Revit.DB.Structure.AnalyticalModel)
                .Select(am => am == null ? null : doc.GetElement(am.GetElementId()) as Floor)
                .Where(f => f != null).ToList();

            using (var agent = new RevitLoadCombinationAgent(doc))
            {
                agent.Deselect(design.RevitLoadCombinationBlackList);
                dlg_data.RevitCombinations.AddRange(agent.Combinations);

                agent.BeginEdit();
                bool proceed;
                using (SlabDesignPreviewControl preview = floors.Count > 0 ? SlabDesignPreviewControl.Create(app.ActiveUIDocument, floors) : null)
                using (SlabDesignDlg dlg = new SlabDesignDlg(dlg_data, preview))
                {
                    RevitProcess.instance().setMainWindowAsOwner(dlg);
                    WindowPlacingManager.Instance.Manage(dlg);
                    proceed = dlg.ShowDialog() == true;
                }
                if (!proceed)
                {
                    agent.DiscardEdit();
                    return;
                }

                if (dlg_data.DesignName != design.Name)
                    AnalysisDesignManager.Instance.Rename(design, dlg_data.DesignName);
                design.UpdateFromViewModel(dlg_data);
                design.RevitLoadCombinationBlackList.Clear();
                design.RevitLoadCombinationBlackList.AddRange(agent.CreateBlackList(dlg_data.RevitCombinations));
                if (design.CalculationState == DesignCalculationState.Calculated)
                    design.CalculationState = DesignCalculationState.CalculationOutOfDate;
                StoreAnalysisDesignManagerData(doc);
                agent.EndEdit();
            }

            if (dlg_data.DialogLogic.ProcessImmediately)
                StartSlabDesignCalculation(doc, design);
        }
    }
}
