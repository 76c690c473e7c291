/*
 * Holds the dialog state for one load nature: how the upper subsystem's load cases with that
 * nature are mapped to Revit load case numbers, plus per-run figures shown beside it. The mapping
 * choice, the target number, the name and the self-weight flag are serialized. The count, the
 * vertical sum and the self-weight case id are marked NonSerialized and are recomputed on each
 * run. Setters raise PropertyChanged for dependent properties so that bound controls refresh.
 */
using System;
using System.ComponentModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.Analysis
{
    [Serializable]
    public class CreateTransferLoadDlgLoadNature : INotifyPropertyChanged
    {
        /// <summary>
        /// The values are 0, 1 and 2, so MapNatureSettingsAsIndex casts in both directions without
        /// a lookup, and reordering them would change stored indices.
        /// </summary>
        public enum MapNatureSettingsEnum
        {
            KeepNumbers = 0,
            MapNumbers = 1,
            IgnoreNature = 2
        }

        public string _natureId = string.Empty;
        private MapNatureSettingsEnum _mapNatureSettings;

        public string NatureId => _natureId;
        public MapNatureSettingsEnum MapNatureSettings => _mapNatureSettings;
        public int MapNatureSettingsAsIndex
        {
            get => (int)MapNatureSettings;
            // Any int is cast without a range check; a value outside 0..2 makes
            // LoadCaseNumberAsString fall to its default case and return an empty string.
            set
            {
                _mapNatureSettings = (MapNatureSettingsEnum)value;
                NotifyPropertyChanged(nameof(IsLoadCaseNumberInputEnabled));
                NotifyPropertyChanged(nameof(LoadCaseNumberAsString));
                NotifyPropertyChanged(nameof(LoadCaseName));
            }
        }
        public bool IsLoadCaseNumberInputEnabled => MapNatureSettings == MapNatureSettingsEnum.MapNumbers;
        public int _loadCaseNumber;
        public int LoadCaseNumber => _loadCaseNumber;
        public string LoadCaseNumberAsString
        {
            get
            {
                // KeepNumbers shows " * " because each source load case keeps its own number,
                // MapNumbers shows the stored target, and IgnoreNature shows nothing.
                switch (_mapNatureSettings) {
                    default:
                        return string.Empty;
                    case MapNatureSettingsEnum.KeepNumbers:
                        return " * ";
                    case MapNatureSettingsEnum.MapNumbers:
                        return _loadCaseNumber.ToString();
                }
            }
            set
            {
                // Input must parse to an int above zero, otherwise an exception is thrown; "0",
                // "-5" and "abc" all throw.
                if (!int.TryParse(value, out _loadCaseNumber) || _loadCaseNumber <= 0) {
                    throw new Exception("Please insert a number > 0");
                }

                // The default name is derived from the number, so LoadCaseName is refreshed after
                // each change.
                NotifyPropertyChanged(nameof(LoadCaseName));
            }
        }
        public string _loadCaseName = string.Empty;
        public string LoadCaseName
        {
            get
            {
                // Example: with MapNumbers, no name and number 300 the getter returns "LC_300"; in
                // other modes the name is always empty.
                if (IsLoadCaseNumberInputEnabled) {
                    if (string.IsNullOrEmpty(_loadCaseName) && _loadCaseNumber > 0) {
                        return $"LC_{_loadCaseNumber}";
                    }

                    return _loadCaseName;
                }

                return string.Empty;
            }
            set { _loadCaseName = value; }
        }
        [NonSerialized]
        public double _sumVerticalLoads;
        public double SumVerticalLoads => _sumVerticalLoads;
        [NonSerialized]
        public int _count;
        [NonSerialized]
        private int _lcSelfWeightWallColumns; // 0: not available
        public int LcSelfWeightWallColumns { get => _lcSelfWeightWallColumns; set => _lcSelfWeightWallColumns = value; }
        private bool _considerLcSelfWeightWallColumns = true;
        /// <summary>
        /// True only when the flag is set and a self-weight case id exists, so an id of 0 yields
        /// false whatever the flag.
        /// </summary>
        public bool ConsiderLcSelfWeightWallColumns { get => _considerLcSelfWeightWallColumns && _lcSelfWeightWallColumns > 0; set => _considerLcSelfWeightWallColumns = value; }
        public bool IsHiddenLcSelfWeightWallColumns => _lcSelfWeightWallColumns == 0;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
