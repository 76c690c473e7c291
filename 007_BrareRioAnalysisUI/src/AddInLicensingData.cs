/*
 * Holds four licensing flags as bindable state. Each setter stores a value and raises
 * PropertyChanged with that property's name only when the value actually differs, so bound views
 * refresh on real changes.
 */
using System.ComponentModel;

namespace BrareRio.Analysis.UI
{
    public class AddInLicensingData : INotifyPropertyChanged
    {
        private bool _isRXA;
        private bool _isRXAlicenseAvailable;
        /// <summary>
        /// Starts true while the other two flags start false, so a new instance reports this
        /// license as available until it is set otherwise.
        /// </summary>
        private bool _isFEAlicenseAvailable = true;
        /// <summary>
        /// Nullable, so it starts as null, a third state that exists before any choice has been
        /// made.
        /// </summary>
        private bool? _doNotAskMeAgain;

        public bool IsRXA
        {
            get => _isRXA;
            set
            {
                if (value == _isRXA)
                    return;
                _isRXA = value;
                NotifyPropertyChanged("IsRXA");
            }
        }

        public bool IsRXAlicenseAvailable
        {
            get => _isRXAlicenseAvailable;
            set
            {
                if (value == _isRXAlicenseAvailable)
                    return;
                _isRXAlicenseAvailable = value;
                NotifyPropertyChanged("IsRXAlicenseAvailable");
            }
        }

        public bool IsFEAlicenseAvailable
        {
            get => _isFEAlicenseAvailable;
            set
            {
                if (value == _isFEAlicenseAvailable)
                    return;
                _isFEAlicenseAvailable = value;
                NotifyPropertyChanged("IsFEAlicenseAvailable");
            }
        }

        public bool? DoNotAskMeAgain
        {
            get => _doNotAskMeAgain;
            set
            {
                // Nullable equality treats null as equal to null, so setting null twice raises
                // nothing.
                if (value == _doNotAskMeAgain)
                    return;
                _doNotAskMeAgain = value;
                NotifyPropertyChanged("DoNotAskMeAgain");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// All callers pass a name; the empty default would tell listeners that every property
        /// changed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
