/*
 * Presents one tendon duct station, or several merged into one, as bindable properties. collect is
 * called for each selected station, first with isFirst true to copy its values and then with false
 * to fold further stations in, so any field on which they disagree becomes its varies marker.
 * collectLocation does the same for the location, which is passed separately. Property setters
 * normalize edits and raise PropertyChanged, while collect and collectLocation write the fields
 * directly and raise nothing. update then copies every field that does not hold a varies marker
 * back onto a station.
 */
using System;
using System.ComponentModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using BrareRio.ExtensionMethods;

using BrareRio.WPF;


namespace BrareRio.Analysis.Properties
{
    public class StructuralTendonStationViewModel : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Nullable so that a merged selection whose stations differ can hold null as the varies
        /// value.
        /// </summary>
        private bool? _isActive = true;
        private bool? _isSupplementaryStation = false;
        private double _location;

        /// <summary>
        /// Sign index of the axis edge distance: 0 for zero, 1 for positive, 2 for negative, or
        /// ComboVaries (-1) after merging stations that differ; the distance itself is kept
        /// unsigned in _axisEdgeDistance.
        /// </summary>
        private int _axisEdgeReference = 1;
        private double _axisEdgeDistance = 0.050;
        /// <summary>
        /// 0 when the station's inclination is set and zero, 1 otherwise, or ComboVaries after a
        /// mixed merge.
        /// </summary>
        private int _inclination = 0;
        /// <summary>
        /// Negative values are all normalized to -1.0, which is also the default.
        /// </summary>
        private double _straightLeft = -1.0;
        private double _straightRight = -1.0;
        #endregion

        #region Properties
        public bool? IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                if (value != _isActive)
                {
                    _isActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        public bool? IsSupplementaryStation
        {
            get
            {
                return _isSupplementaryStation;
            }
            set
            {
                if (value != _isSupplementaryStation)
                {
                    _isSupplementaryStation = value;
                    NotifyPropertyChanged("IsSupplementaryStation");
                    // IsDeactivationProhibited is computed from this property, so its change is
                    // announced too.
                    NotifyPropertyChanged("IsDeactivationProhibited");
                }
            }
        }

        public double Location
        {
            get
            {
                return _location;
            }
            set
            {
                if (value != _location)
                {
                    _location = value;
                    NotifyPropertyChanged("Location");
                }
            }
        }

        /// <summary>
        /// Plain public field: unlike the properties, assigning it raises no PropertyChanged.
        /// </summary>
        public double CurveParameter = 0;

        public int AxisEdgeReference
        {
            get
            {
                return _axisEdgeReference;
            }
            set
            {
                if (value != _axisEdgeReference)
                {
                    _axisEdgeReference = value;
                    NotifyPropertyChanged("AxisEdgeReference");
                }
            }
        }
        
        public double AxisEdgeDistance
        {
            get
            {
                return _axisEdgeDistance;
            }
            set
            {
                // Only the magnitude is stored and the sign lives in AxisEdgeReference, so
                // entering -0.03 stores 0.03.
                var dist = Math.Abs(value);
                if (dist != _axisEdgeDistance)
                {
                    _axisEdgeDistance = dist;
                    NotifyPropertyChanged("AxisEdgeDistance");
                }
            }
        }
        
        public int Inclination
        {
            get
            {
                return _inclination;
            }
            set
            {
                // Clamped to 0 or 1, e.g. 5 becomes 1 and -1 becomes 0, so this setter never
                // produces ComboVaries.
                var indx = Math.Max(0, Math.Min(value, 1));
                if (indx != _inclination)
                {
                    _inclination = indx;
                    NotifyPropertyChanged("Inclination");
                }
            }
        }
        
        public double StraightLeft
        {
            get
            {
                return _straightLeft;
            }
            set
            {
                // Any negative entry collapses to -1.0, e.g. -0.5 and -3 both store -1.0, so it
                // compares equal to the default.
                value = value < 0.0 ? -1.0 : value;
                if (value != _straightLeft)
                {
                    _straightLeft = value;
                    NotifyPropertyChanged("StraightLeft");
                }
            }
        }
        
        public double StraightRight
        {
            get
            {
                return _straightRight;
            }
            set
            {
                value = value < 0.0 ? -1.0 : value;
                if (value != _straightRight)
                {
                    _straightRight = value;
                    NotifyPropertyChanged("StraightRight");
                }
            }
        }
        
        public bool IsDeactivationProhibited
        {
            get
            {
                // True only for an explicit true; false and null (a mixed selection) both allow
                // deactivation.
                if (IsSupplementaryStation == true)
                    return true;
                return false;
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;


        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        #region Methods

        public void collect(ESTendonDuctStation stationProps, bool isFirst = true)
        {
            // Classifies the signed distance with a 1e-05 tolerance: a magnitude below 1e-05 gives
            // 0, while 0.04 gives 1 and -0.04 gives 2.
            int axisEdgeReference = Math.Abs(stationProps.AxisEdgeDistance) < 1.0e-05 ? 0
                                  : (stationProps.AxisEdgeDistance > 0.0) ? 1 : 2;
            
            // Index 0 needs both a stored inclination and a value within 1e-07 of zero; a missing
            // inclination counts as 1.
            int inclination = stationProps.InclinationHasValue && BrareRio.Utils.Math.isEqual(stationProps.Inclination, 0.0, 1.0e-07) ? 0 : 1;

            // A marking element id of Int32.MinValue or Int32.MaxValue flags the station as
            // supplementary.
            bool is_marker = (stationProps.MarkingElementId == Int32.MinValue) || (stationProps.MarkingElementId == Int32.MaxValue);

            // The first station overwrites every field, which also clears varies markers left by
            // an earlier selection.
            if (isFirst)
            {
                _isActive = stationProps.IsActive;
                _isSupplementaryStation = is_marker;
                _axisEdgeReference = axisEdgeReference;
                _axisEdgeDistance = Math.Abs(stationProps.AxisEdgeDistance);
                _inclination = inclination;
                _straightLeft = stationProps.StraightLeft;
                _straightRight = stationProps.StraightRight;
            }
            else
            {
                // Each merge keeps the value while stations agree and switches to the field's
                // varies marker at the first difference. The helpers keep a marker against any
                // later input, so once a field varies it stays that way.
                _isActive = _isActive.Collect(stationProps.IsActive);
                _isSupplementaryStation = _isSupplementaryStation.Collect(is_marker);
                _axisEdgeReference = _axisEdgeReference.CollectIndex(axisEdgeReference);
                _axisEdgeDistance = _axisEdgeDistance.Collect(Math.Abs(stationProps.AxisEdgeDistance));
                _inclination = _inclination.CollectIndex(inclination);
                _straightLeft = _straightLeft.Collect(stationProps.StraightLeft);
                _straightRight = _straightRight.Collect(stationProps.StraightRight);
            }
        }


        public void collectLocation(double location, bool isFirst = true)
        {
            if (isFirst)
            {
                _location = location;
            }
            else
            {
                // Same 0.001 tolerance as the double merge: 2.0 and 2.0005 keep 2.0, while 2.0 and
                // 2.01 give DoubleVaries.
                if (Math.Abs(location - _location) > 0.001)
                {
                    _location = VariousValue.DoubleVaries;
                }
            }
        }


        public void update(ESTendonDuctStation stationProps)
        {
            // Each Update call leaves the station's value untouched when the field holds its
            // varies marker, so an unedited mixed field keeps every station's own value.
            _location.Update(ref stationProps.Location);
            _isActive.Update(ref stationProps.IsActive);
            // Rebuilds the signed distance from index and magnitude. Index 0 writes 0.0, and index
            // 2 writes -0.05 for a magnitude of 0.05. A mixed index keeps each station's current
            // sign.
            if (_axisEdgeDistance != VariousValue.DoubleVaries)
            {
                stationProps.AxisEdgeDistance = _axisEdgeReference == 0 ? 0.0
                                              : _axisEdgeReference == 2 ? -_axisEdgeDistance
                                              : _axisEdgeReference == VariousValue.ComboVaries && stationProps.AxisEdgeDistance < 0.0 ? -_axisEdgeDistance
                                              : _axisEdgeDistance;
            }
            if (_inclination != VariousValue.ComboVaries)
            {
                // The assignment sets InclinationHasValue to whether the index is 0 and tests the
                // result. Index 0 therefore also writes an inclination of 0, while index 1 clears
                // the flag and leaves Inclination as it was.
                if (stationProps.InclinationHasValue = _inclination == 0)
                {
                    stationProps.Inclination = 0;
                }
            }
            _straightLeft.Update(ref stationProps.StraightLeft);
            _straightRight.Update(ref stationProps.StraightRight);
        }
        #endregion
    }
}
