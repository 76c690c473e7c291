// The column design steps of the analysis and design workflow: written from their callers
// (ColumnDesignCmd, analysis_design_control's DesignActionDictionary); the first commit lacks them.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Properties;
using BrareRio.Analysis.UI;
using BrareRio.DBUtils;
using BrareRio.Threading;
using BrareRio.WPF;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace BrareRio.Analysis
{
    public static partial class AnalysisDesignWorkflow
    {
        /// <summary>
        /// Gives the analytical models the column design's name and writes each one's design
        /// result (results[i] belongs to analyticalIds[i]; null writes none). False when the
        /// transaction fails.
        /// </summary>
        public static bool AssignColumnDesignToElements(Document doc, string designName, List<ElementId> analyticalIds,
            List<ColumnDesignDlgModel.DesignResultData> results)
        {
            var pm = new PropertyManager(doc);
            using (var tx = new Transaction(doc, "Assign Column Design"))
            {
                if (tx.Start() != TransactionStatus.Started)
                    return false;
                for (int i = 0; i < analyticalIds.Count; i++)
                {
                    Element element = doc.GetElement(analyticalIds[i]);
                    if (element == null)
                        continue;
                    ESProperties properties = pm.getProperties(element) ?? new ESProperties();
                    properties.Design = designName;
                    pm.StoreProperties(element, properties);
                    if (results != null && i < results.Count)
                        results[i]?.WriteToDesignParameters(element);
                }
                return tx.Commit() == TransactionStatus.Committed;
            }
        }

        /// <summary>Writes the design result of every column of the dialog data to its analytical model.</summary>
        public static bool StoreDesignResults(Document doc, ColumnDesignDlgModel data)
        {
            using (var tx = new Transaction(doc, "Store Column Design Results"))
            {
                if (tx.Start() != TransactionStatus.Started)
                    return false;
                foreach (var column in data.Columns)
                    column.DesignResult?.WriteToDesignParameters(doc.GetElement(column.RevitElement)?.GetAnalyticalModel());
                return tx.Commit() == TransactionStatus.Committed;
            }
        }

        /// <summary>
        /// The dialog data of a stored column design: its settings and combinations, and the
        /// columns whose analytical models carry its name.
        /// </summary>
        public static ColumnDesignDlgModel CreateColumnDesignDlgModel(Document doc, ColumnDesignItem item)
        {
            var data = new ColumnDesignDlgModel(doc)
            {
                Name = item.Name,
                NameIsReadonly = true,
                Design = item.DesignProperties,
                DesignFixationDegreeAtTop = item.DesignFixationDegreeAtTop,
                DesignFixationDegreeAtBottom = item.DesignFixationDegreeAtBottom,
                ReinforcementDesign = item.ReinforcementDesign,
                FireProtectionProof = item.FireProtectionProof,
                UseRevitCombinations = item.UseRevitDefinedLoadcaseCombinations,
            };
            data.EchoPresets = StorableDataHelper<ColumnDesignEchoSet>.Read(doc);
            if ((data.EchoPresets?.Count ?? 0) == 0)
                data.EchoPresets = ColumnDesignEchoSet.CreateDefaultPresets();

            data.initialize(ElementsByDesign(doc, BuiltInCategory.OST_StructuralColumns, d => d == item.Name).Select(e => e.UniqueId).ToList());

            data.RevitCombinations.AddRange(RevitLoadCombinationAgent.GetLoadCombinations(doc, item.RevitLoadCombinationBlackList));
            foreach (string stored in item.UserDefinedLoadcaseCombinations)
            {
                // number, action type and formula separated by tabs, as GetUserDefinedCombinations writes them
                string[] parts = stored.Split('\t');
                if (parts.Length < 3 || !int.TryParse(parts[0], out int number))
                    continue;
                data.UserDefinedCombinations.Add(CreateDesignCombination(number, parts[1], parts[2]));
            }
            return data;
        }

        /// <summary>Writes the .dat of a stored column design and schedules its calculation.</summary>
        public static void CalculateColumnDesign(UIApplication app, object design)
        {
            var item = design as ColumnDesignItem;
            if (item == null)
                return;
            UIDocument uiDoc = app.ActiveUIDocument;
            Document doc = uiDoc.Document;
            var data = CreateColumnDesignDlgModel(doc, item);
            string datFilename = Calculation.WriteColumnProjectDat(uiDoc, data);
            if (string.IsNullOrEmpty(datFilename))
                return;
            AnalysisDesignManager.Instance.SetDesignItemFilenameIfEmpty(item.Name, datFilename);
            Calculation.ScheduleCalculation(doc, AnalysisDesignUtil.DesignSubdirectoryPath(doc, DesignCategory.Column) + datFilename + ".dat",
                item.Handle.ToString(), string.Empty);
            Calculation.StartWaitingTasks();
        }

        /// <summary>
        /// Opens the column design dialog on a stored design; the dialog edits the design's
        /// settings in place. Calculates it when the dialog asks for it.
        /// </summary>
        public static void EditColumnDesign(UIApplication app, object design)
        {
            var item = design as ColumnDesignItem;
            if (item == null)
                return;
            UIDocument uiDoc = app.ActiveUIDocument;
            var data = CreateColumnDesignDlgModel(uiDoc.Document, item);
            bool? result;
            using (LoadCaseMarker marker = LoadCaseMarker.Create(uiDoc))
            using (var dialog = new ColumnDesignDlg(data, marker))
            {
                RevitProcess.instance().setMainWindowAsOwner(dialog);
                WindowPlacingManager.Instance.Manage(dialog);
                result = dialog.ShowDialog();
            }
            if (result == true && data.IsProcessImmediately)
                CalculateColumnDesign(app, item);
        }

        /// <summary>Selects the structural columns whose analytical models carry no design.</summary>
        public static void SelectColumnsWithoutDesign(UIApplication app, object design)
        {
            UIDocument uiDoc = app.ActiveUIDocument;
            uiDoc.Selection.SetElementIds(ElementsByDesign(uiDoc.Document, BuiltInCategory.OST_StructuralColumns, string.IsNullOrEmpty).Select(e => e.Id).ToList());
        }
    }
}
