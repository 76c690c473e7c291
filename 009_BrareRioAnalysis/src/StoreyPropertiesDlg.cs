/*
 * Computes per-storey properties, shows them in a dialog and stores the dialog settings with the
 * project. StoreyPropertiesCmd checks that the building manager has a graph with nodes, reads
 * StoreyPropertiesSettings from the project dictionary or falls back to defaults, fills in an
 * Excel path, runs StoreyPropertiesAnalyser over the storeys and opens StoreyPropertiesDlg on a
 * StoreyPropertiesDlgData holding the settings and result rows. The dialog can rerun the analysis
 * with the current settings and export the rows to an xlsx file. The settings instance is shared
 * by reference, so what the dialog changes is what OK writes back inside a transaction; Cancel
 * writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xaml;
using System.Linq;
using System.Diagnostics;
using System.IO;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Analysis;
using BrareRio.WPF;
using BrareRio.DBUtils;
using Transaction = Autodesk.Revit.DB.Transaction;
using BrareRio.Threading;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Persisted in the project dictionary under Key. SetDefaults gives five of the members the
    /// same values as their initializers before stored data is read; the other members get no value
    /// there.
    /// </summary>
    [Serializable()]
    public class StoreyPropertiesSettings
    {
        public static string Key { get { return "ELBENOR_STOREY_DLG_SETT"; } }

        [System.Runtime.Serialization.OnDeserializing]
        private void SetDefaults(System.Runtime.Serialization.StreamingContext sc)
        {
            ConsiderWallShearStiffness = true;
            WallBendingFixationDegree = 0.5;
            ColumnBendingFixationDegree = 0.5;
            AllowableShearStressConcrete = 182880.0;
            AllowableShearStressSteel = 4.572e+07;
        }

        public bool ConsiderWallBendingInPlane { get; set; }
        public bool ConsiderWallBendingLateral { get; set; }
        public bool ConsiderWallShearStiffness { get; set; } = true;
        public double WallBendingFixationDegree { get; set; } = 0.5;
        public bool ConsiderColumnBending { get; set; }
        public double ColumnBendingFixationDegree { get; set; } = 0.5;

        public double AllowableShearStressConcrete { get; set; } = 182880.0;    // [N/m2]
        public double AllowableShearStressSteel { get; set; } = 4.572e+07;     // [N/m2]

        /// <summary>
        /// Empty by default; the command replaces an empty or whitespace path with the main system
        /// path changed to the xlsx extension.
        /// </summary>
        public string PathExportToExcel { get; set; } = String.Empty;
    }

    /// <summary>
    /// One row per storey; the grids pick their columns from these properties by name, so renaming
    /// a property means updating the PropertyFilter sets in the dialog.
    /// </summary>
    public class StoreyPropertiesResults
    {
        [UniversalDataColumnInfo("Level Name")]
        public string LevelName { get; set; } = String.Empty;
        public double Elevation { get; set; }       // [m]
        public double Lx { get; set; }              // [m]
        public double Ly { get; set; }              // [m]
        public double Mass { get; set; }            // [kN/m]
        public double XM { get; set; }              // [m]
        public double YM { get; set; }              // [m]
        public double ZM { get; set; }              // [m]
        public double StiffX { get; set; }          // [kN/m]
        /// <summary>
        /// The attribute gives the column header and format; {0:F3} prints 1.23456 as 1.235. The
        /// ratio is nullable, so a row can leave it empty.
        /// </summary>
        [UniversalDataColumnInfo("Ratio", "{0:F3}")]
        public double? RatioStiffX { get; set; }
        public double StiffY { get; set; }          // [kN/m]
        [UniversalDataColumnInfo("Ratio", "{0:F3}")]
        public double? RatioStiffY { get; set; }
        public double XR { get; set; }              // [m]
        public double YR { get; set; }              // [m]
        public double ZR { get; set; }              // [m]
        public double XEcc { get; set; }            // [m]
        public double YEcc { get; set; }            // [m]
        public double CapaX { get; set; }           // [kN/m]
        [UniversalDataColumnInfo("Ratio", "{0:F3}")]
        public double? RatioCapaX { get; set; }
        public double CapaY { get; set; }           // [kN/m]
        [UniversalDataColumnInfo("Ratio", "{0:F3}")]
        public double? RatioCapaY { get; set; }
    }

    /// <summary>
    /// Binding source for the dialog. Only Results raises PropertyChanged, with "Results" supplied
    /// by the CallerMemberName default, so bindings on Results update when new rows are assigned,
    /// while Settings stays the same instance throughout.
    /// </summary>
    public class StoreyPropertiesDlgData : INotifyPropertyChanged
    {
        public StoreyPropertiesSettings Settings { get; set; } = new StoreyPropertiesSettings();

        private List<StoreyPropertiesResults> _results;

        public List<StoreyPropertiesResults> Results
        {
            get { return _results; }
            set
            {
                _results = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public partial class StoreyPropertiesDlg : Window
    {
        /// <summary>
        /// Document used for unit formatting, the export, the main system path and reruns of the
        /// analysis.
        /// </summary>
        private Document _revit_document;

        public StoreyPropertiesDlg(Document doc, StoreyPropertiesDlgData data)
        {
            // Both arguments are required; either one being null throws before any UI is created.
            if (doc == null || data == null)
                throw new ArgumentNullException();
            _revit_document = doc;

            OverrideCulture.InitializeComponent(this, InitializeComponent);

            // DataContext is set after the XAML is loaded, so bindings resolve against data from
            // here on.
            this.DataContext = data;


            // Each grid gets its own converter built from the document.
            DataGrid_Geometry.Converter = new UniversalDataColumnConverter(doc);
            DataGrid_Stiffness.Converter = new UniversalDataColumnConverter(doc);
            DataGrid_Capacity.Converter = new UniversalDataColumnConverter(doc);


            // Each grid shows only the Results properties named in its set; LevelName and
            // Elevation appear in all three, so each table carries the storey name and height.
            DataGrid_Geometry.PropertyFilter = new HashSet<string>() { "LevelName", "Elevation",
                "Lx", "Ly", "Mass", "XM", "YM", "XR", "YR", "XEcc", "YEcc" };
            DataGrid_Stiffness.PropertyFilter = new HashSet<string>() { "LevelName", "Elevation",
                "StiffX", "RatioStiffX", "StiffY", "RatioStiffY" };
            DataGrid_Capacity.PropertyFilter = new HashSet<string>() { "LevelName", "Elevation",
                "CapaX", "RatioCapaX", "CapaY", "RatioCapaY" };


            // The delegates below capture this Units object for formatting and parsing.
            var doc_units = doc.GetUnits();
            // The provider and parser are set on the shared UnitHelper instance, replacing any
            // earlier ones. Only the "UT_Stress" type is handled: other types format as an empty
            // string and fail to parse with value 0.
            UnitHelper.Instance.ValueStringProvider = (double val, string type) =>
            {
                return type == "UT_Stress"
                       ? UnitFormatUtils.Format(doc_units, SpecTypeId.Stress, val, false)
                       : String.Empty;
            };
            UnitHelper.Instance.ValueStringParser = (string valstring, string unittype, out double value) =>
            {
                if (unittype == "UT_Stress")
                    return UnitFormatUtils.TryParse(doc_units, SpecTypeId.Stress, valstring, out value);
                value = 0.0;
                return false;
            };
        }

        private void BtnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            try {
                // Returns silently when the DataContext is not dialog data.
                StoreyPropertiesDlgData data = this.DataContext as StoreyPropertiesDlgData;
                if (data == null) {
                    return;
                }

                // The file picker starts in the folder of the last export path, and the file name
                // always gets .xlsx, so a stored report.xls is offered as report.xlsx.
                string directory = Path.GetDirectoryName(data.Settings.PathExportToExcel);
                string filename = Path.GetFileNameWithoutExtension(data.Settings.PathExportToExcel) + ".xlsx";

                // If that folder does not exist, the main system path's folder and name are used
                // instead; with no main system path the click does nothing.
                if (!Directory.Exists(directory)) {
                    string path = Application.Instance.MainSystemPathName(_revit_document);
                    if (String.IsNullOrEmpty(path)) {
                        return;
                    }
                    directory = Path.GetDirectoryName(path);
                    filename = Path.GetFileNameWithoutExtension(path) + ".xlsx";
                }

                // An open-file dialog with CheckFileExists false works as a save picker: a new
                // file name may be typed, but its folder must exist.
                var ofd = new System.Windows.Forms.OpenFileDialog
                {
                    Title = "Select Excel File",
                    InitialDirectory = directory,
                    FileName = filename,
                    DefaultExt = "xlsx",
                    Filter = "Excel files (*.xlsx)|*.xlsx;*.XLSX;*.xls;*.XLS|All Files (*.*)|*.*",
                    FilterIndex = 1,
                    CheckFileExists = false,
                    CheckPathExists = true,
                    Multiselect = false,
                };

                // Cancel or a blank name leaves both the stored path and any file untouched.
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK && !String.IsNullOrWhiteSpace(ofd.FileName)) {

                    // The path is stored before exporting, so it is kept even if Export fails or
                    // throws.
                    data.Settings.PathExportToExcel = ofd.FileName;

                    XlsxExporter exporter = new XlsxExporter(_revit_document);

                    exporter.AddTable(data.Results, "Storey Properties");

                    // On success the workbook is opened with the program the shell associates with
                    // it; a failure to launch it is ignored.
                    if (exporter.Export(ofd.FileName)) {
                        try {
                            Process.Start(ofd.FileName);
                        } catch (Exception) {
                        }
                    }
                }
            } catch (Exception ex) {
                // Any exception, from path handling through the export, ends in one warning
                // showing its message.
                MessageBox.warning(string.Format(LocalResources.Instance.GetString("EXCEL_EXPORT_FAILED_WITH_MSG"), ex.Message));
            }
        }

        private void BtnApplySettings_Click(object sender, RoutedEventArgs e) // Apply settings
        {
            try {
                StoreyPropertiesDlgData data = this.DataContext as StoreyPropertiesDlgData;
                if (data == null) {
                    return;
                }

                // The analysis reruns with data.Settings as currently edited, and the storeys are
                // determined afresh from the document.
                StoreyPropertiesAnalyser analyser = new StoreyPropertiesAnalyser(_revit_document, data.Settings);

                Dictionary<ElementId, List<Element>> levels = StoreyPropertiesAnalyser.DetermineStoreysToAnalyse(_revit_document);

                List<StoreyPropertiesResults> results = analyser.AnalyseStoreys(levels);

                // An empty result keeps the previous rows instead of clearing the grids.
                if (results.Count > 0) {
                    data.Results = results;
                }

            } catch (Exception ex) {
                // The previous rows and settings stay bound, so Export and Apply remain usable.
                MessageBox.warning(ex.Message);
            }
        }

        private void OnHelpBtn_Click(object sender, RoutedEventArgs e)
        {
            HelpViewingUtil.ShowFEAX("cmdref/results/storey_properties.html");
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult decides what ShowDialog returns to the command: true stores the
            // settings, false leaves the project unchanged.
            DialogResult = false;
            Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }

    /// <summary>
    /// Manual mode lets the command open its own transaction for storing the settings.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class StoreyPropertiesCmd : AnalysisCommand
    {
        protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            // A missing manager or graph counts as zero nodes, so all three cases stop with the
            // same notification.
            BuildingManager bmgr = BuildingManager.GetInitializedInstance(RevitDocument);
            if ((bmgr?.BuildingGraph?.CountNodes ?? 0) < 1) {
                MessageBox.notification("FEAX_STR_BUILDING_MANAGER", "FEAX_STR_BUILDING_MANAGER_FAILS_ALERT");
                return Result.Failed;
            }

            StoreyPropertiesSettings settings = new StoreyPropertiesSettings();

            ProjectDictionaryAccess db = new ProjectDictionaryAccess(RevitDocument);
            // A failed read or a null result falls back to default settings.
            bool read_ok = db.deserializeFromDictionary(StoreyPropertiesSettings.Key, out settings);

            if (!read_ok || settings == null) {
                settings = new StoreyPropertiesSettings();
            }

            // A null path from stored data also takes this branch. Example: a main system path
            // ending in model.abc becomes model.xlsx in the same folder.
            if (string.IsNullOrWhiteSpace(settings.PathExportToExcel)) {
                string path = Application.Instance.MainSystemPathName(RevitDocument);
                // An invalid path ends the command as failed before any analysis runs.
                if (CheckAndNotify.IsInvalidPathName(path))
                    return Result.Failed;

                settings.PathExportToExcel = System.IO.Path.ChangeExtension(path, "xlsx");
            }

            StoreyPropertiesAnalyser analyser = new StoreyPropertiesAnalyser(RevitDocument, settings);

            Dictionary<ElementId, List<Element>> levels = StoreyPropertiesAnalyser.DetermineStoreysToAnalyse(RevitDocument);


            // No storeys means a warning and failure; an empty result list below fails without a
            // message.
            if (levels.Count == 0) {
                MessageBox.warning("FEAX_ALERT_NO_FLOORS_PRESENT_CANT_CONTINUE");
                return Result.Failed;
            }

            List<StoreyPropertiesResults> results = analyser.AnalyseStoreys(levels);

            if (results.Count < 1) {
                return Result.Failed;
            }


            // The dialog data wraps the same settings object that is serialized after OK.
            StoreyPropertiesDlgData data = new StoreyPropertiesDlgData() { Settings = settings, Results = results };

            StoreyPropertiesDlg dlg = new StoreyPropertiesDlg(RevitDocument, data);

            RevitProcess.instance().setMainWindowAsOwner(dlg);

            WindowPlacingManager.Instance.Manage(dlg);

            // The Revit main window owns the dialog, and ShowDialog blocks the command until the
            // dialog closes.
            var result = dlg.ShowDialog();

            if (result == true) {
                // Writing to the project dictionary changes the document, so it runs inside a
                // transaction; Cancel or closing the window skips this, and edits to the in-memory
                // settings are not stored.
                using (Transaction transaction = new Transaction(RevitDocument)) {

                    transaction.Start("Storing dialog settings to database");

                    db.serializeToDictionary(StoreyPropertiesSettings.Key, settings);
                    transaction.Commit();
                }
            }
            // Succeeded is returned whether the dialog was accepted or cancelled.
            return Result.Succeeded;
        }
    }
}
