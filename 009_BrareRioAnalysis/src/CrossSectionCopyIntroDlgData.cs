/*
 * Holds the dialog's values and raises PropertyChanged for binding. Every setter returns early
 * when the value is unchanged, so notifications fire only on real changes. The number setter also
 * ignores negative values. The designation setter ignores null, so the designation starts as an
 * empty string and never becomes null.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrareRio.Analysis
{
    public class CrossSectionCopyIntroDlgData : INotifyPropertyChanged
    {
        private int _crossSectionNumber;
        private string _crossSectionDesignation = string.Empty;
        private bool _hasPolygonalAbility;
        private bool _convertToPolygonal;

        public event PropertyChangedEventHandler PropertyChanged;

        public int CrossSectionNumber
        {
            get => _crossSectionNumber;
            set
            {
                // For example, setting -1 leaves the previous number in place and raises no event.
                if (value < 0 || value == _crossSectionNumber)
                    return;

                _crossSectionNumber = value;
                // With no argument, CallerMemberName passes "CrossSectionNumber".
                NotifyPropertyChanged();
            }
        }

        public string CrossSectionDesignation
        {
            get => _crossSectionDesignation;
            set
            {
                // Ignoring null lets the dialog read Length without checking for null.
                if (value == null || value == _crossSectionDesignation)
                    return;

                _crossSectionDesignation = value;
                NotifyPropertyChanged();
            }
        }

        public bool HasPolygonalAbility
        {
            get => _hasPolygonalAbility;
            set
            {
                if (value == _hasPolygonalAbility)
                    return;

                _hasPolygonalAbility = value;
                NotifyPropertyChanged(nameof(HasPolygonalAbility));
            }
        }

        public bool ConvertToPolygonal
        {
            get => _convertToPolygonal;
            set
            {
                if (value == _convertToPolygonal)
                    return;

                _convertToPolygonal = value;
                NotifyPropertyChanged(nameof(ConvertToPolygonal));
            }
        }

        /// <summary>
        /// If PropertyChanged has no subscribers, it is null and nothing is invoked.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
