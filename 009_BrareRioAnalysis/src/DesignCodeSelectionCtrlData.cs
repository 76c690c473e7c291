/*
 * Keeps the design code selection as two indices: a position in DesignCodeGroups and a position
 * within that group's list. DesignCodeEnumGroups holds enum values at the same positions.
 * SelectedCountryCode translates between an enum value and this index pair; OTHER or an unknown
 * value selects group 2 and adds an "Other" group. The index setters check the upper bound and
 * raise PropertyChanged for every dependent property so bound controls refresh. A value of -1
 * means nothing is selected.
 */
using System.Collections.Generic;
using System.Linq;
using BrareRio.DB;
using System;
using System.ComponentModel;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Stores the information about the current design code country and group
    /// and the selection of the related combo boxes
    /// </summary>
    public class DesignCodeSelectionCtrlData : INotifyPropertyChanged
    {
        // design code references
        // use "-1" to avoid default assignment
        private Dictionary<string, List<string>> _designCodeGroups = null;
        /// <summary>
        /// Parallel to _designCodeGroups: each position describes the same code in both maps, e.g.
        /// EU position 1 is "DIN EN1992-2004" and Germany, and position 2 is "EN 1992-2004" and
        /// CodeGroup.
        /// </summary>
        private Dictionary<DesignCodePrimaryGroup, List<DesignCodeCountry>> _designCodeEnumGroups = null;
        /// <summary>
        /// -1 means undefined, and 2 means the "Other" group.
        /// </summary>
        private int _primaryGroupIdx = -1;
        private int _countryCodeIdx = -1;

        /// <summary>
        /// Created on first read. The same instance is later extended with "Other" by the
        /// SelectedCountryCode setter, so its key count can grow from 2 to 3.
        /// </summary>
        public Dictionary<string, List<string>> DesignCodeGroups
        {
            get
            {
                return _designCodeGroups
                       ?? (_designCodeGroups = new Dictionary<string, List<string>> {
                            { "EU", new List<string>() {
                                      "BS EN1992-2004",
                                      "DIN EN1992-2004",
                                      "EN 1992-2004",
                                      "NF EN1992-2004",
                                      "OEN EN1992-2004",
                                      "SIA 262",
                                      "UNI DM-2018"} },
                            { "US", new List<string>() { "US_ACI-318-14" } },
                        });
            }
        }

        /// <summary>
        /// Created on first read; the order of entries must match DesignCodeGroups.
        /// </summary>
        public Dictionary<DesignCodePrimaryGroup, List<DesignCodeCountry>> DesignCodeEnumGroups
        {
            get
            {
                return _designCodeEnumGroups
                       ?? (_designCodeEnumGroups = new Dictionary<DesignCodePrimaryGroup, List<DesignCodeCountry>> {
                            { DesignCodePrimaryGroup.Eq,
                                new List<DesignCodeCountry>() { 
                                    DesignCodeCountry.UnitedKingdom, 
                                    DesignCodeCountry.Germany, 
                                    DesignCodeCountry.CodeGroup, 
                                    DesignCodeCountry.France, 
                                    DesignCodeCountry.Austria,  
                                    DesignCodeCountry.Switzerland, 
                                    DesignCodeCountry.Italy } },
                            { DesignCodePrimaryGroup.Sp, 
                                new List<DesignCodeCountry>() { 
                                    DesignCodeCountry.US_ACI_318_14 } },
                        });
            }
        }

        public DesignCodeCountry SelectedCountryCode
        {
            get
            {
                // The group index is compared with the integer values of DesignCodePrimaryGroup.Eq
                // and Sp and then used as a position, e.g. group position 1 with code 0 gives
                // US_ACI_318_14.
                if ((_primaryGroupIdx == (int)DesignCodePrimaryGroup.Eq || _primaryGroupIdx == (int)DesignCodePrimaryGroup.Sp)
                    && _countryCodeIdx >= 0)
                    return DesignCodeEnumGroups.ElementAt(_primaryGroupIdx).Value.ElementAt(_countryCodeIdx);
                else if (IsOtherCountryCode)
                    return DesignCodeCountry.OTHER;
                else
                {
                    // Reading this is allowed only for a known code or the "Other" group; in any
                    // other state it asserts and throws.
                    string exceptionMsg = "Access to unset value, call IsCountryCodeKnown first!";
                    Debug.rvt_assert(false, exceptionMsg);
                    throw new Exception(exceptionMsg);
                }
            }
            set
            {
                // Each group's list is searched in turn, and the first match sets both indices.
                // Because IndexOf overwrites _countryCodeIdx on every pass, a value found nowhere
                // leaves it at -1. For example, Germany gives group 0 and code 1.
                bool is_false_country = true;
                if (value != DesignCodeCountry.OTHER)
                {
                    _primaryGroupIdx = -1;
                    int prim_grp_idx = -1;
                    foreach (var it in DesignCodeEnumGroups)
                    {
                        ++prim_grp_idx;
                        _countryCodeIdx = it.Value.IndexOf(value);
                        if (_countryCodeIdx >= 0)
                        {
                            _primaryGroupIdx = prim_grp_idx;
                            is_false_country = false;
                            break;
                        }
                    }
                }
                // OTHER and values found in no group are both mapped to the "Other" group.
                if (is_false_country)
                {
                    // add "Other", if it was not already added
                    if (DesignCodeGroups.Count < 3)
                        DesignCodeGroups.Add("Other", new List<string>() { "" });
                    _primaryGroupIdx = 2;
                    _countryCodeIdx = -1;
                }

                // All index-derived properties are announced, because a single assignment can
                // change both indices.
                NotifyPropertyChanged("SelectedPrimaryGroupIndex");
                NotifyPropertyChanged("SelectedCountryCodeIndex");
                NotifyPropertyChanged("IsCountryCodeUndefined");
                NotifyPropertyChanged("IsOtherCountryCode");
            }
        }

        public bool IsOtherCountryCode
        {
            // 2 is the position at which the setter above adds the "Other" group.
            get { return _primaryGroupIdx == 2; }
        }

        public bool IsCountryCodeKnown
        {
            get { return (_primaryGroupIdx == (int)DesignCodePrimaryGroup.Eq || _primaryGroupIdx == (int)DesignCodePrimaryGroup.Sp)
                         && _countryCodeIdx >= 0 ; }
        }

        public bool IsCountryCodeUndefined
        {
            // True in the initial state, before any group has been chosen.
            get { return _primaryGroupIdx < 0; }
        }

        /// <summary>
        /// Gets or sets the index of the currently selected primary group combo box item
        /// </summary>
        public int SelectedPrimaryGroupIndex
        {
            get { return _primaryGroupIdx; }
            set
            {
                // Only the upper bound is checked, so a negative value is accepted and clears the
                // code index in the branch below.
                if (value >= DesignCodeGroups.Count)
                    throw new ArgumentOutOfRangeException();

                if (value == _primaryGroupIdx)
                    return;

                _primaryGroupIdx = value;
                NotifyPropertyChanged("SelectedPrimaryGroupIndex");

                if (_primaryGroupIdx == (int)DesignCodePrimaryGroup.Eq || _primaryGroupIdx == (int)DesignCodePrimaryGroup.Sp)
                {
                    // The current code is kept if it exists in the new group. Otherwise it falls
                    // back to the first code, e.g. SIA 262 (index 5 in EU) becomes 0 when
                    // switching to the single-entry US list.
                    if(_countryCodeIdx >= DesignCodeGroups.ElementAt(_primaryGroupIdx).Value.Count)
                    {
                        _countryCodeIdx = 0;
                        NotifyPropertyChanged("SelectedCountryCodeIndex");
                    }
                }
                else
                {
                    // Groups other than Eq and Sp have no selectable code index.
                    _countryCodeIdx = -1;
                    NotifyPropertyChanged("SelectedCountryCodeIndex");
                }

                // update dependent properties
                NotifyPropertyChanged("IsOtherCountryCode");
                // These flags all depend on _primaryGroupIdx, so they must be announced whenever
                // it changes.
                NotifyPropertyChanged("IsCountryCodeKnown");
                NotifyPropertyChanged("IsCountryCodeUndefined");
            }
        }

        /// <summary>
        /// Gets or sets the index of the currently selected design code combo box item
        /// </summary>
        public int SelectedCountryCodeIndex
        {
            get { return _countryCodeIdx; }
            set
            {
                // The group index is used as a position. When it is -1, ElementAt itself throws
                // ArgumentOutOfRangeException; for "Other" only 0 or negative values pass.
                if (value >= DesignCodeGroups.ElementAt(_primaryGroupIdx).Value.Count)
                    throw new ArgumentOutOfRangeException();

                // Setting the same index again raises no event.
                if (value == _countryCodeIdx)
                    return;

                _countryCodeIdx = value;
                NotifyPropertyChanged("SelectedCountryCodeIndex");
            }
        }

        // the triggered property changes of this control
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty name tells WPF bindings that all properties of this object may have changed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            // notify the callbacks
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
