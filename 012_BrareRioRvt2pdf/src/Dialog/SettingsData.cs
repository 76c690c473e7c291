/*
 * Holds the settings of a Revit-to-PDF export dialog as one serializable object that WPF controls
 * bind to, with setters that raise PropertyChanged for the view. Initialize first looks for
 * settings stored in the project under Key, then converts an older Rvt2pdfSettingsData entry, and
 * otherwise builds defaults from the document path. InitializeCategories must supply the
 * per-category parameter names before SelectedCategory is set, because that setter reads both
 * category dictionaries. The Add and Remove commands move parameter names between AvailableParams
 * and U3DMetaData and store the chosen list back per category. The other commands open file or
 * colour dialogs, update paths through the setters, or write the whole object to a .dat file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Revit.DB;
using elbenor.pdf3d.wrapper;
using BrareRio.DBUtils;
using BrareRio.Rvt2pdf.FormIO;
using Color = System.Windows.Media.Color;

namespace BrareRio.Rvt2pdf.Dialog
{
  
    /// <summary>
    /// Fields are the persisted state; m_allCategoryParams and the PropertyChanged event are marked
    /// NonSerialized, so serializers that honour the attribute leave them out and they must be
    /// rebuilt after loading.
    /// </summary>
    [Serializable]
    public class SettingsData : INotifyPropertyChanged
    {
        /// <summary>
        /// Level-of-detail values as whole numbers; ConvertFrom derives them from the older
        /// fractional values times 100, so an old 0.3 becomes 30.
        /// </summary>
        private int m_loDOverall = 30;
        private int m_loDReinforcement = 10;
        private string m_pdfPath = "";
        private string m_javaScriptPath = "";
        private bool m_delete3DModel = true;
        private bool m_includeHeader = true;
        /// <summary>
        /// Stored as an "#AARRGGBB" string rather than a brush, so it serializes; the
        /// BackgroundColor property parses and formats it.
        /// </summary>
        private string m_backgroundColor = "#FFFFFFFF";
        private bool m_useActiveView = true;
        private string m_headerPath = "";
        private PdfFormat m_3DFormat = PdfFormat.PRC;
        /// <summary>
        /// Display label for each page size, exposed through PaperSizes for a combo box whose
        /// selected key is SelectedPaperSize; every constructor sets it through this initializer,
        /// including the private one used by ConvertFrom.
        /// </summary>
        private readonly Dictionary<PDFpageSize, string> m_paperSizes = new Dictionary<PDFpageSize, string>
        {
            {PDFpageSize.A3, "A3 - 297 x 420 [mm]"},
            {PDFpageSize.A4, "A4 - 210 x 297 [mm]"},
            {PDFpageSize.A5, "A5 - 148 x 210 [mm]"},
            {PDFpageSize.B4, "B4 - 250 x 353 [mm]"},
            {PDFpageSize.B5, "B5 - 176 x 250 [mm]"},
            {PDFpageSize.Letter, "Letter - 8.5 x 11 [inches]"},
            {PDFpageSize.Legal, "Legal - 8.5 x 14 [inches]"}
        };

        private PDFpageSize m_pageCode = PDFpageSize.A4;

        /// <summary>
        /// Default settings for a document: the PDF goes next to the model with its extension
        /// swapped, so "C:\p\model.rvt" gives "C:\p\model.pdf", and an empty path gives the
        /// relative "untitled.pdf"; the header logo defaults to brarerio.png in the assembly's
        /// folder.
        /// </summary>
        public SettingsData(string path)
        {
            m_pdfPath = string.IsNullOrEmpty(path) ? "untitled.pdf" : Path.ChangeExtension(path, "pdf");
            var location = Path.GetDirectoryName(this.GetType().Assembly.Location);
            m_headerPath = location == null ? "brarerio.png" : Path.Combine(location, "brarerio.png");
        }

        /// <summary>
        /// Used only by ConvertFrom's object initializer; field initializers still run, so unset
        /// fields keep their defaults.
        /// </summary>
        private SettingsData()
        {
        }
        
        /// <summary>
        /// Copies category data from another instance by passing its dictionaries to the overload
        /// below.
        /// </summary>
        public void InitializeCategories(SettingsData data)
        {
            InitializeCategories(data.m_allCategoryParams, data.m_currentCategories);
        }

        /// <summary>
        /// An empty parameter map returns at once and leaves earlier category state untouched.
        /// Otherwise both inputs are copied, categories that already have a selection keep it, and
        /// new ones start with "Material" and "Category". currentCategoryNames must not be empty,
        /// because First throws on an empty dictionary.
        /// </summary>
        public void InitializeCategories(IDictionary<int, IList<string>> allParamsForCurrentCategories, IDictionary<int, string> currentCategoryNames)
        {
            if (allParamsForCurrentCategories.Any() == false)
            {
                return;
            }
            m_allCategoryParams = new Dictionary<int, IList<string>>(allParamsForCurrentCategories);

            // After loading or conversion m_exportParameters may already hold saved selections; it
            // is only created when absent, so those selections survive.
            if (m_exportParameters == null)
            {
                m_exportParameters = new Dictionary<int, List<string>>();
            }
            
            foreach (var val in allParamsForCurrentCategories)
            {
                if (m_exportParameters.ContainsKey(val.Key) == false)
                {
                    m_exportParameters.Add(val.Key, new List<string>() { "Material", "Category" });
                }                
            }

            m_currentCategories = new Dictionary<int, string>(currentCategoryNames);
            // Setting the property rather than the field runs the setter, which fills U3DMetaData
            // and AvailableParams for the first category as enumerated.
            SelectedCategory = m_currentCategories.First().Key;
        }

        [NonSerialized]
        private IDictionary<int, IList<string>> m_allCategoryParams;
        private bool m_includeJavaScript;
        private bool m_optiFileSz;
        /// <summary>
        /// Category id mapped to the parameter names chosen for export; it is serialized, unlike
        /// the full parameter list above.
        /// </summary>
        private Dictionary<int, List<string>> m_exportParameters;
        private bool m_attachUrl;
        private PageOrientation m_pageOrientation;
        private IDictionary<int, string> m_currentCategories;
        private int m_selectedCategory;
        private bool m_useActiveViewEnabled;
        private int m_selectedParameter;
        private int m_selectedMetaData;

        /// <summary>
        /// Entry name under which Initialize looks for these settings in the project dictionary.
        /// </summary>
        public const string Key = "BrareRio_Pdf_Export_2018";

        public Dictionary<int, List<string>> ExportParams => m_exportParameters;
        public ObservableCollection<string> AvailableParams { get; set; }
        public ObservableCollection<string> U3DMetaData { get; set; }

        

        /// <summary>
        /// The category's parameters minus those already chosen; Except also drops duplicates, so
        /// [Material, Mark, Mark] minus [Material] gives [Mark]. The id must be present in
        /// m_allCategoryParams, or the indexer throws KeyNotFoundException.
        /// </summary>
        private IList<string> getAvailableParams(int categoryId)
        {
            
            var alreadyAdded = new List<string>(U3DMetaData);
            var available = m_allCategoryParams[categoryId];
            return available.Except(alreadyAdded).ToList();
        }

        /// <summary>
        /// Each read of the property builds a new command object around the private method.
        /// </summary>
        public ICommand SetPdfSaveLocation
        {
            get
            {
                //Return a custom class that has a way to call a delegate Action..
                return new CommandHandler(setPdfSaveLocation, true);//Simple wrapper around the "setPdfSaveLocation" that can be called from a binding
            }
        }

        public string PdfFileLocation
        {
            get => m_pdfPath;
            set
            {
                m_pdfPath = value;
                onPropertyChanged("PdfFileLocation");
            }
        }

        public bool UseActiveViewEnabled
        {
            get => m_useActiveViewEnabled;
            set
            {
                m_useActiveViewEnabled = value;
                onPropertyChanged("UseActiveViewEnabled");
            }
        }

        public Dictionary<PDFpageSize, string> PaperSizes => m_paperSizes;
        /// <summary>
        /// Unlike most setters here, this one raises no PropertyChanged.
        /// </summary>
        public PDFpageSize SelectedPaperSize
        {
            get => m_pageCode;
            set => m_pageCode = value;
        }

        public PageOrientation PageOrientation
        {
            get => m_pageOrientation;
            set
            {
                m_pageOrientation = value;
                onPropertyChanged("PageOrientation");
            }
        }

        public int OverallDetail
        {
            get => m_loDOverall;
            set
            {
                m_loDOverall = value;
                onPropertyChanged("OverallDetail");
            }
        }

        public int ReinforcementDetail
        {
            get => m_loDReinforcement;
            set
            {
                m_loDReinforcement = value;
                onPropertyChanged("ReinforcementDetail");
            }
        }

        public bool UseActiveViewSettings
        {
            get => m_useActiveView;
            set
            {
                m_useActiveView = value;
                onPropertyChanged("UseActiveViewSettings");
            }
        }


        public ICommand OpenColorDialog
        {
            get
            {
                //Return a custom class that has a way to call a delegate Action..
                return new CommandHandler(ExecuteColorDialog, true);
            }
        }


        /// <summary>
        /// The getter builds a new brush from the stored string on each read, with white when the
        /// conversion yields null. The setter writes alpha first, so opaque red is stored as
        /// "#FFFF0000".
        /// </summary>
        public SolidColorBrush BackgroundColor
        {
            get
            {
                var color = ColorConverter.ConvertFromString(m_backgroundColor);
                if (color == null) return Brushes.White;
                var actualColor = (Color)color;
                return new SolidColorBrush(actualColor);
            }
            set
            {
                var oldColor = value.Color;
                m_backgroundColor = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", oldColor.A, oldColor.R, oldColor.G, oldColor.B);
                onPropertyChanged("BackgroundColor");
            }
        }

        public IDictionary<int, string> Categories => m_currentCategories;

        /// <summary>
        /// For combobox with categories
        /// </summary>
        public int SelectedCategory
        {
            get => m_selectedCategory;
            // Rebuilds both lists in place with Clear and Add when they exist, so bound controls
            // keep the same collection instances; no PropertyChanged is raised. The indexer throws
            // for an id that InitializeCategories did not add, so the ?? fallback covers only a
            // stored null list.
            set
            {
                m_selectedCategory = value;

                List<string> selectedMetaData = m_exportParameters[m_selectedCategory] ?? new List<string>();

                if (U3DMetaData == null)
                {
                    U3DMetaData = new ObservableCollection<string>();
                }
                else
                {
                    U3DMetaData.Clear();
                }

                foreach (var str in selectedMetaData)
                {
                    U3DMetaData.Add(str);

                }

                // Must run after U3DMetaData is filled, because getAvailableParams excludes
                // whatever it holds.
                var availableParams = getAvailableParams(m_selectedCategory) ?? new List<string>();
                if (AvailableParams == null)
                {
                    AvailableParams = new ObservableCollection<string>();
                }
                else
                {
                    AvailableParams.Clear();
                }

                foreach (var str in availableParams)
                {
                    AvailableParams.Add(str);
                    
                }
            }
        }
        
        /// <summary>
        /// Index into AvailableParams used by add; SelectedMetaData below is the matching index
        /// into U3DMetaData used by remove.
        /// </summary>
        public int SelectedParameter
        {
            get => m_selectedParameter;
            set
            {
                m_selectedParameter = value;
                onPropertyChanged("SelectedParameter");
            }
        }

        public int SelectedMetaData
        {
            get => m_selectedMetaData;
            set
            {
                m_selectedMetaData = value;
                onPropertyChanged("SelectedMetaData");
            }
        }

        public ICommand Add
        {
            get
            {
                return new CommandHandler(add, true);
            }
        }

        public ICommand Remove
        {
            get
            {
                return new CommandHandler(remove, true);
            }
        }

        public bool IncludeHeader
        {
            get => m_includeHeader;
            set
            {
                m_includeHeader = value;
                onPropertyChanged("IncludeHeader");
            }
        }

        public string LogoFileLocation
        {
            get => m_headerPath;
            set
            {
                m_headerPath = value;
                onPropertyChanged("LogoFileLocation");
            }
        }



        public ICommand GetLogoLocation => new CommandHandler(getLogoLocation, true);

        public bool IncludeJavaScriptFile
        {
            get => m_includeJavaScript;

            set
            {
                m_includeJavaScript = value;
                onPropertyChanged("IncludeJavaScriptFile");
            }
        }

        public string JsFileLocation
        {
            get => m_javaScriptPath;
            set
            {
                m_javaScriptPath = value;
                onPropertyChanged("JsFileLocation");
            }
        }

        public ICommand GetJsLocation => new CommandHandler(getJsLocation, true);


        public PdfFormat PdfFormat
        {
            get => m_3DFormat;
            set
            {
                m_3DFormat = value;
                onPropertyChanged("PdfFormat");
            }

        }

        public bool Delete3DModel
        {
            get => m_delete3DModel;
            set
            {
                m_delete3DModel = value;
                onPropertyChanged("Delete3DModel");
            }
        }

        public bool OptimizeFileSize
        {
            get => m_optiFileSz;
            set
            {
                m_optiFileSz = value;
                onPropertyChanged("OptimizeFileSize");
            }
        }

        public bool AttachObjectTypeUrl
        {
            get => m_attachUrl;
            set
            {
                m_attachUrl = value;
                onPropertyChanged("AttachObjectTypeUrl");
            }
        }

        public ICommand ExportSettings => new CommandHandler(exportSettings, true);

        /// <summary>
        /// Returns settings for the document but does not fill category data; the caller still has
        /// to call InitializeCategories before category selection works.
        /// </summary>
        public static SettingsData Initialize(Document rvtDoc)
        {
            var accessObj = new ProjectDictionaryAccess(rvtDoc);
            // Lookup order: settings under Key first, then the older
            // "BrareRio_Rvt2pdf_SettingsData" entry converted, and otherwise defaults derived from
            // the document path.
            accessObj.deserializeFromDictionary<SettingsData>(Key, out var srvObj);
            if (srvObj == null)
            {
                accessObj.deserializeFromDictionary("BrareRio_Rvt2pdf_SettingsData", out Rvt2pdfSettingsData oldData);

                if (oldData == null)
                {
                    srvObj = new SettingsData(rvtDoc.PathName);
                }
                else
                {
                    srvObj = ConvertFrom(oldData);
                }
                    
            }

            // The active-view option can only be used when the active view is a 3D view; otherwise
            // a saved true value is turned off here.
            srvObj.UseActiveViewEnabled = rvtDoc.ActiveView is View3D;
            if (!(rvtDoc.ActiveView is View3D))
            {
                srvObj.UseActiveViewSettings = false;
            }

            return srvObj;
        }



        /// <summary>
        /// Maps the older settings type field by field. The background takes the first three array
        /// elements as red, green and blue with alpha forced to 255. Detail levels are scaled by
        /// 100, truncated and made positive, so -0.257 becomes 25. PortraitEPUB becomes Portrait
        /// and any other orientation Landscape. The export-parameter dictionary is copied, but its
        /// lists are the same list objects.
        /// </summary>
        public static SettingsData ConvertFrom(Rvt2pdfSettingsData old)
        {
            var a = new Color { A = 255, R = (byte)old.m_backgroundColor[0], G = (byte)old.m_backgroundColor[1], B = (byte)old.m_backgroundColor[2] };

            return new SettingsData
            {
                m_attachUrl = old.m_attachUrl,
                m_loDReinforcement = Math.Abs((int)(old.m_LoD_reinforcement * 100)),
                m_backgroundColor = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", a.A, a.R, a.G, a.B),
                m_delete3DModel = old.m_deleteU3D,
                m_exportParameters = new Dictionary<int, List<string>>(old.m_exportParameters),
                m_headerPath = old.m_headerPath,
                m_includeHeader = old.m_includeHeader,
                m_includeJavaScript = old.m_includeJavaScript,
                m_javaScriptPath = old.m_javaScriptPath,
                m_optiFileSz = old.m_optiFileSz,
                m_3DFormat = old.m_3dFormat,
                m_loDOverall = Math.Abs((int)(old.m_LoD_overall * 100)),
                m_pageCode = old.m_pageCode,
                m_pdfPath = old.m_pdfPath,
                m_useActiveView = old.m_useActiveView,
                m_pageOrientation = old.m_pageOrientation == PDFpageOrientation.PortraitEPUB ? PageOrientation.Portrait : PageOrientation.Landscape,
            };
        }

        #region Commands

        /// <summary>
        /// Moves the selected entry from AvailableParams to the end of U3DMetaData. A negative
        /// index is treated as 0; an index past the end throws, and the exception is written to the
        /// console and rethrown.
        /// </summary>
        private void add()
        {
            try
            {
                if (AvailableParams.Count == 0)
                {
                    return;
                }

                if (SelectedParameter < 0)
                {
                    SelectedParameter = 0;
                }
                
                var val = AvailableParams[SelectedParameter];
                AvailableParams.RemoveAt(SelectedParameter);
                U3DMetaData.Add(val);
                
                // A fresh copy of the chosen list is stored for the category, so later edits of
                // U3DMetaData do not change it until the next add or remove.
                m_exportParameters[SelectedCategory] = new List<string>(U3DMetaData);

                // Both selections reset to the first item after the lists change.
                SelectedParameter = 0;
                SelectedMetaData = 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Mirrors add: the chosen entry goes back to the end of AvailableParams, not to its
        /// earlier position.
        /// </summary>
        private void remove()
        {
            try
            {
                if (U3DMetaData.Count == 0)
                {
                    return;
                }

                if (SelectedMetaData < 0)
                {
                    SelectedMetaData = 0;
                }

                var val = U3DMetaData[SelectedMetaData];
                U3DMetaData.RemoveAt(SelectedMetaData);
                AvailableParams.Add(val);

                m_exportParameters[SelectedCategory] = new List<string>(U3DMetaData);

                SelectedMetaData = 0;
                SelectedParameter = 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Starts the save dialog at the current PDF path when one is set and only changes
        /// PdfFileLocation on OK.
        /// </summary>
        private void setPdfSaveLocation()
        {
            var saveFileDialog1 = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "pdf Files (*.pdf)|*.pdf| All files (*.*)|*.*",
                Title = "PDF file",
                RestoreDirectory = true,
                AddExtension = false,
                ValidateNames = true
            };

            if (string.IsNullOrWhiteSpace(m_pdfPath) == false)
            {
                saveFileDialog1.InitialDirectory = Path.GetDirectoryName(m_pdfPath);
                saveFileDialog1.FileName = m_pdfPath;
            }

            System.Windows.Forms.DialogResult result = saveFileDialog1.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The extension check is case-sensitive, so "report.PDF" is rewritten to
                // "report.pdf", and "report" becomes "report.pdf".
                PdfFileLocation = Path.GetExtension(saveFileDialog1.FileName) == ".pdf" ? saveFileDialog1.FileName : Path.ChangeExtension(saveFileDialog1.FileName, ".pdf");
            }
        }

        /// <summary>
        /// The WinForms colour is copied channel by channel into a WPF colour, and the
        /// BackgroundColor setter stores it as a string and notifies the view.
        /// </summary>
        public void ExecuteColorDialog()
        {
            System.Windows.Forms.ColorDialog colorD = new System.Windows.Forms.ColorDialog();

            System.Windows.Forms.DialogResult result = colorD.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var actualColor = Color.FromArgb(colorD.Color.A, colorD.Color.R, colorD.Color.G, colorD.Color.B);
                BackgroundColor = new SolidColorBrush(actualColor);
            }
        }

        /// <summary>
        /// Offers PNG files only and opens in the folder of the current logo path when one is set.
        /// </summary>
        private void getLogoLocation()
        {
            
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "PNG Files | *.png",
                Title = "Select file to include in header",
                DefaultExt = ".png",
                FileName = "brarerio.png",
            };

            if (string.IsNullOrWhiteSpace(m_headerPath) == false)
            {
                openFileDialog1.InitialDirectory = Path.GetDirectoryName(m_headerPath);
            }

            System.Windows.Forms.DialogResult result = openFileDialog1.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                LogoFileLocation =  openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Opens in the folder of the PDF output path, not of the current JavaScript path.
        /// </summary>
        private void getJsLocation()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "JavaScript Files | *.js",
                Title = "Include JavaScript",
                DefaultExt = ".js",
                FileName = "",
            };

            if (string.IsNullOrWhiteSpace(m_pdfPath) == false)
            {
                openFileDialog1.InitialDirectory = Path.GetDirectoryName(m_pdfPath);
            }

            System.Windows.Forms.DialogResult result = openFileDialog1.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                JsFileLocation = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Proposes "&lt;pdf name&gt;.dat" in the PDF's folder; Cancel leaves filename empty and
        /// returns without writing.
        /// </summary>
        private void exportSettings()
        {
            var saveFileDialog1 = new System.Windows.Forms.SaveFileDialog
            {
                RestoreDirectory = true,
                AddExtension = false,
                ValidateNames = true
            };
            

            try
            {
                var filename = string.Empty;
                if (string.IsNullOrWhiteSpace(m_pdfPath) == false)
                {
                    saveFileDialog1.InitialDirectory = Path.GetDirectoryName(m_pdfPath);
                    saveFileDialog1.FileName = Path.GetFileNameWithoutExtension(m_pdfPath) + ".dat";
                }
                System.Windows.Forms.DialogResult result = saveFileDialog1.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // Forces the .dat extension with the same case-sensitive check used for the
                    // PDF path.
                    filename = Path.GetExtension(saveFileDialog1.FileName) == ".dat" ? saveFileDialog1.FileName : Path.ChangeExtension(saveFileDialog1.FileName, ".dat");
                }
                if (string.IsNullOrWhiteSpace(filename))
                {
                    return;
                }

                // The whole object is serialized into one string and written as a single line.
                var jsonStr = SerializationHelper.serializeToBase64(this);
                var objWriter = new StreamWriter(filename);
                objWriter.WriteLine(jsonStr);
                objWriter.Close();
            }
            catch (OperationCanceledException)
            {

            }

        }

        #endregion Commands

        #region NotifyPropertyChanged

        /// <summary>
        /// NonSerialized on the event's backing field keeps subscribed handlers out of the
        /// serialized data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called by the setters with the bound property's name so WPF bindings re-read the value.
        /// </summary>
        private void onPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion NotifyPropertyChanged
    }
}
