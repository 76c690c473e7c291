using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Generates the FE system of the active 3D view (the main system, or the subsystem the view
    /// stands for) with the settings of the SystemGenerateDlg, writes its .dat file and starts the
    /// calculation.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class SystemGenerateCmd : AnalysisCommand
    {
        /// <summary>The model categories a view must show for the export.</summary>
        public static IEnumerable<BuiltInCategory> RequiredModelCategories => new[]
        {
            BuiltInCategory.OST_Floors,
            BuiltInCategory.OST_Walls,
            BuiltInCategory.OST_StructuralColumns,
            BuiltInCategory.OST_StructuralFraming,
            BuiltInCategory.OST_StructuralFoundation,
        };

        /// <summary>The analytical model categories a view must show for the export.</summary>
        public static IEnumerable<BuiltInCategory> RequiredAnalyticalModelCategories => new[]
        {
            BuiltInCategory.OST_ColumnAnalytical,
            BuiltInCategory.OST_BeamAnalytical,
            BuiltInCategory.OST_BraceAnalytical,
            BuiltInCategory.OST_WallAnalytical,
            BuiltInCategory.OST_FloorAnalytical,
            BuiltInCategory.OST_FoundationSlabAnalytical,
            BuiltInCategory.OST_IsolatedFoundationAnalytical,
            BuiltInCategory.OST_WallFoundationAnalytical,
        };

        /// <summary>
        /// The names of the given categories hidden in the view, one a line; empty when all are
        /// shown.
        /// </summary>
        public static string GetMissingVisiblitiesInView(Document doc, View view, IEnumerable<BuiltInCategory> categories)
        {
            var missing = new List<string>();
            foreach (var bic in categories)
            {
                Category category = Category.GetCategory(doc, bic);
                if (category != null && view.GetCategoryHidden(category.Id))
                    missing.Add(category.Name);
            }
            return string.Join(Environment.NewLine, missing);
        }

        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = cmdData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            View3D view = uidoc.ActiveGraphicalView as View3D;
            if (view == null)
            {
                MessageBox.warning("FEAX_STR_ALERT_MAIN_SYSTEM_EXPORT");
                return Result.Failed;
            }

            SystemGenerateData data = CreateData(doc, view);
            if (data == null)
                return Result.Failed;

            View base_view = (doc.GetElement(view.ViewTemplateId) as View) ?? view;
            SubsystemViewBuilder.PreliminaryCheckViewUsability(base_view, doc, MessageBox.warning);

            var dlg = new SystemGenerateDlg(doc, data);
            BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(dlg);
            if (dlg.ShowDialog() != true)
                return Result.Cancelled;

            return Generate(doc, view, data) ? Result.Succeeded : Result.Failed;
        }

        /// <summary>
        /// The generation data of the view: its stored settings, the main system's name and folder
        /// and, for a subsystem view, the subsystem's name and folder. Null when the main system
        /// has no valid path.
        /// </summary>
        internal static SystemGenerateData CreateData(Document doc, View3D view)
        {
            string mainSystem = Application.Instance.MainSystemPathName(doc);
            if (CheckAndNotify.IsInvalidPathName(mainSystem))
                return null;

            var access = new DBUtils.ElementDictionaryAccess(view);
            if (!access.deserializeFromDictionary(SystemGenerateData.ViewDependentData.Key, out SystemGenerateData.ViewDependentData viewData) || viewData == null)
                viewData = new SystemGenerateData.ViewDependentData();

            var data = new SystemGenerateData(viewData)
            {
                ProjectName = Path.GetFileNameWithoutExtension(mainSystem),
                MainSystemDirectory = Path.GetDirectoryName(mainSystem),
                ProjectCdbPath = mainSystem,
                IsExperimentalEnabled = BrareRio.Registry.isExperimentalModeEnabled(@"Software\BrareRio\FEAX"),
                DeadLoadCases = new FilteredElementCollector(doc).OfClass(typeof(LoadCase)).Cast<LoadCase>()
                    .OrderBy(lc => lc.Number).Select(lc => (lc.Number, lc.Name)).ToList(),
            };

            if (DBUtils.Parameters.readParameter(view, SharedParameter.Parameter.BrareRio_SubsystemName, out string subsystemName)
                && !string.IsNullOrWhiteSpace(subsystemName))
            {
                DBUtils.Parameters.readParameter(view, SharedParameter.Parameter.BrareRio_SubsystemPath, out string subsystemPath);
                data.SubSystemName = subsystemName;
                data.AnalysisName = subsystemName;
                data.SubSystemDirectory = string.IsNullOrWhiteSpace(subsystemPath)
                    ? Path.Combine(data.MainSystemDirectory, data.ProjectName + "_subsystems")
                    : FileSystem.Utils.makeAbsolutePath(subsystemPath, data.MainSystemDirectory);
            }
            return data;
        }

        /// <summary>
        /// Stores the settings in the view (and, for the main system, the view in the project),
        /// then generates the system.
        /// </summary>
        internal static bool Generate(Document doc, View3D view, SystemGenerateData data)
        {
            bool isSubsystem = !string.IsNullOrEmpty(data.SubSystemName);
            using (var trans = new Autodesk.Revit.DB.Transaction(doc, "System generation settings"))
            {
                if (trans.Start() == TransactionStatus.Started)
                {
                    new DBUtils.ElementDictionaryAccess(view).serializeToDictionary(SystemGenerateData.ViewDependentData.Key, data.ViewData);
                    if (!isSubsystem)
                    {
                        var projData = new SystemGenerateData.ProjectDependendData
                        {
                            MainSystemExportViewId = view.Id.IntegerValue,
                            MainSystemExportViewUniqueID = view.UniqueId,
                        };
                        new DBUtils.ProjectDictionaryAccess(doc).serializeToDictionary(SystemGenerateData.ProjectDependendData.Key, projData);
                    }
                    trans.Commit();
                }
            }

            Revit.Supplements.FailureHandler.ClearMessages();
            bool ok = isSubsystem
                ? SystemGenerateWorker.GenerateSubsystemModel(doc, view, data)
                : SystemGenerateWorker.Generate3DFEAModel(doc, data);
            if (Revit.Supplements.FailureHandler.CountMessages() > 0)
                Revit.Supplements.FailureHandler.TreatFailures(new UIDocument(doc));
            return ok;
        }
    }
}
