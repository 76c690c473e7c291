using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Controls;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The display settings of a result view: on/off, source (system index) and case, what is
    /// shown (the Displayed paths with their Styles), legend, mesh, scale and view optimisation.
    /// It is stored with the view it belongs to (SerializeToElement) and in templates.
    /// </summary>
    [Serializable]
    public class ResultsDisplayConfigContentDlgData : INotifyPropertyChanged
    {
        private static readonly Guid s_schemaGuid = new Guid("9c3e5a71-2f4b-4d86-b0e9-6a1d3c8f2e54");
        private const string s_fieldName = "ResultsDisplayConfig";

        public ResultsDisplayConfigContentDlgData()
            : this(CaseType.Loadcase)
        {
        }

        /// <summary>New settings start as the built-in template of their case mode.</summary>
        public ResultsDisplayConfigContentDlgData(CaseType caseMode)
        {
            _caseMode = caseMode;
            Displayed.AddRange(ResultsDisplayConfigTemplate.GetBuiltInResults(caseMode));
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool _isEnabled;
        public bool IsEnabled { get => _isEnabled; set => set(ref _isEnabled, value); }

        private bool _showResults = true;
        public bool ShowResults { get => _showResults; set => set(ref _showResults, value); }

        private bool _optimizeView;
        public bool OptimizeView { get => _optimizeView; set => set(ref _optimizeView, value); }

        private bool _showLegend = true;
        public bool ShowLegend { get => _showLegend; set => set(ref _showLegend, value); }

        private bool _showMesh;
        public bool ShowMesh { get => _showMesh; set => set(ref _showMesh, value); }

        private double _scaleFactor = 1.0;
        public double ScaleFactor { get => _scaleFactor; set => set(ref _scaleFactor, value); }

        private int _selectedSystemIndex = -1;
        public int SelectedSystemIndex { get => _selectedSystemIndex; set => set(ref _selectedSystemIndex, value); }

        private int _selectedLoadCaseIndex = -1;
        public int SelectedLoadCaseIndex { get => _selectedLoadCaseIndex; set => set(ref _selectedLoadCaseIndex, value); }

        private CaseType _caseMode = CaseType.Loadcase;
        public CaseType CaseMode { get => _caseMode; set => set(ref _caseMode, value); }

        private string _selectedDisplayConfigTemplate = string.Empty;
        public string SelectedDisplayConfigTemplate { get => _selectedDisplayConfigTemplate; set => set(ref _selectedDisplayConfigTemplate, value); }

        private string _attachedViewGuidParent = string.Empty;
        public string AttachedViewGuidParent { get => _attachedViewGuidParent; set => set(ref _attachedViewGuidParent, value); }

        /// <summary>The results shown, in display order.</summary>
        public List<(CategoryType, ResultType, DisplayType, DisplayValue)> Displayed { get; } = new List<(CategoryType, ResultType, DisplayType, DisplayValue)>();

        public Dictionary<(CategoryType, ResultType, DisplayType, DisplayValue), ResultTypeStyle> Styles { get; } = new Dictionary<(CategoryType, ResultType, DisplayType, DisplayValue), ResultTypeStyle>();

        // The combo box items are made for one dialog and are not stored. They are held as plain
        // objects, so the settings class names no WPF type (it is stored with BinaryFormatter).
        [NonSerialized]
        private ObservableCollection<object> _systems;
        public ObservableCollection<object> Systems => _systems ?? (_systems = new ObservableCollection<object>());

        [NonSerialized]
        private ObservableCollection<object> _loadCases;
        public ObservableCollection<object> LoadCases => _loadCases ?? (_loadCases = new ObservableCollection<object>());

        /// <summary>The results to display with their styles.</summary>
        public ResultsDisplayConfig GetConfig()
        {
            var config = new ResultsDisplayConfig();
            foreach (var (ct, rt, dt, dv) in Displayed)
                config.Add(ct, rt, dt, dv, Styles);
            return config;
        }

        /// <summary>Takes over the display settings of another (not its combo box items).</summary>
        public void SetData(ResultsDisplayConfigContentDlgData other)
        {
            if (other == null || ReferenceEquals(other, this))
                return;
            IsEnabled = other.IsEnabled;
            ShowResults = other.ShowResults;
            OptimizeView = other.OptimizeView;
            ShowLegend = other.ShowLegend;
            ShowMesh = other.ShowMesh;
            ScaleFactor = other.ScaleFactor;
            SelectedSystemIndex = other.SelectedSystemIndex;
            SelectedLoadCaseIndex = other.SelectedLoadCaseIndex;
            CaseMode = other.CaseMode;
            SelectedDisplayConfigTemplate = other.SelectedDisplayConfigTemplate;
            AttachedViewGuidParent = other.AttachedViewGuidParent;
            Displayed.Clear();
            Displayed.AddRange(other.Displayed);
            Styles.Clear();
            foreach (var style in other.Styles)
                Styles.Add(style.Key, style.Value);
        }

        private static Schema getSchema()
        {
            var schema = Schema.Lookup(s_schemaGuid);
            if (schema == null)
            {
                var sb = new SchemaBuilder(s_schemaGuid);
                sb.SetSchemaName("BrareRio_ResultsDisplayConfig");
                sb.SetReadAccessLevel(AccessLevel.Public);
                sb.SetWriteAccessLevel(AccessLevel.Public);
                sb.AddArrayField(s_fieldName, typeof(byte));
                schema = sb.Finish();
            }
            return schema;
        }

        /// <summary>Stores the settings with the element (a view); the caller holds the transaction.</summary>
        public void SerializeToElement(Element element)
        {
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, this);
                var schema = getSchema();
                var entity = new Entity(schema);
                entity.Set<IList<byte>>(s_fieldName, ms.ToArray().ToList());
                element.SetEntity(entity);
            }
        }

        /// <summary>The settings stored with the element, or null.</summary>
        public static ResultsDisplayConfigContentDlgData DeserializeFromElement(Element element)
        {
            var schema = Schema.Lookup(s_schemaGuid);
            if (schema == null || element == null)
                return null;
            var entity = element.GetEntity(schema);
            if (entity == null || !entity.IsValid())
                return null;
            var data = entity.Get<IList<byte>>(s_fieldName);
            if (data == null || data.Count == 0)
                return null;
            using (var ms = new MemoryStream(data.ToArray()))
                return new BinaryFormatter().Deserialize(ms) as ResultsDisplayConfigContentDlgData;
        }

        public static void RemoveFromElement(Element element)
        {
            var schema = Schema.Lookup(s_schemaGuid);
            if (schema != null && element != null)
                element.DeleteEntity(schema);
        }
    }

    /// <summary>The combo box items of the display settings (kept apart so the settings class names no WPF type).</summary>
    public static class ResultsDisplayConfigContentDlgDataItems
    {
        /// <summary>
        /// The systems, and the cases of the selected system for the case mode; where no system or
        /// case is chosen, the first is taken.
        /// </summary>
        public static void FillComboBoxes<T>(this ResultsDisplayConfigContentDlgData data, List<T> systemItems, Dictionary<int, Dictionary<CaseType, List<T>>> caseItems)
        {
            data.Systems.Clear();
            foreach (var item in systemItems)
                data.Systems.Add(item);
            if (data.SelectedSystemIndex == -1 && data.Systems.Count > 0)
                data.SelectedSystemIndex = 0;
            data.LoadCases.Clear();
            if (caseItems.TryGetValue(data.SelectedSystemIndex, out var cases) && cases.TryGetValue(data.CaseMode, out var items))
                foreach (var item in items)
                    data.LoadCases.Add(item);
            if (data.SelectedLoadCaseIndex == -1 && data.LoadCases.Count > 0)
                data.SelectedLoadCaseIndex = 0;
        }

        public static ComboBoxItem GetSelectedLoadCaseItem(this ResultsDisplayConfigContentDlgData data)
        {
            return data.SelectedLoadCaseIndex >= 0 && data.SelectedLoadCaseIndex < data.LoadCases.Count ? data.LoadCases[data.SelectedLoadCaseIndex] as ComboBoxItem : null;
        }
    }
}
