/*
 * Holds the input of the load division dialog and shows it in a WPF window bound to that data.
 * LoadDivisionDlgData raises PropertyChanged only when a stored value actually changes. The window
 * copies the data's bounds into the load case text box once, in its constructor, and sets name
 * rules on the name box. A nested multi-value converter turns the start case and case count into
 * the suffix preview. The OK and Cancel buttons set DialogResult before closing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using BrareRio.Analysis.UI;

namespace BrareRio.Analysis
{
    public class LoadDivisionDlgData : INotifyPropertyChanged
    {
        /// <summary>
        /// Exposed as double for binding but stored as int. The value is rounded with Math.Round's
        /// default round-half-to-even rule, so 101.4 stores 101 and 102.5 stores 102, and a value
        /// that rounds to the current case raises no notification.
        /// </summary>
        public double StartLoadCase
        {
            get => _startLoadCase;
            set
            {
                int tmp = (int)System.Math.Round(value, 0);
                if (tmp == _startLoadCase) return;
                _startLoadCase = tmp;
                NotifyPropertyChanged();
            }
        }

        public int LoadCaseCount
        {
            get => _loadCaseCount;
            set
            {
                if (value == _loadCaseCount) return;
                _loadCaseCount = value;
                NotifyPropertyChanged();
            }
        }

        public string LoadCaseNamePrefix
        {
            get => _loadCaseNamePrefix;
            set
            {
                if (_loadCaseNamePrefix == value) return;

                _loadCaseNamePrefix = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so each setter
        /// raises the event for its own property.
        /// </summary>
        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }






        private int _startLoadCase = 101;
        private int _loadCaseCount = 1;
        /// <summary>
        /// These public fields are read only when the dialog is constructed, so changing them
        /// afterwards does not move the text box limits.
        /// </summary>
        public int LoadCaseLowerBound = 1;
        public int LoadCaseUpperBound = 999900;
        private string _loadCaseNamePrefix = "";
    }

    /// <summary>
    /// Interaction logic for LoadDivisionDlg.xaml
    /// </summary>
    public partial class LoadDivisionDlg : Window
    {
        /// <summary>
        /// Each access returns a new converter instance.
        /// </summary>
        public static System.Windows.Data.IMultiValueConverter LoadcaseAppendixConverter => new LoadcaseAppendixBuilder();



        public LoadDivisionDlg(LoadDivisionDlgData data)
        {
            DataContext = data;
            WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);

            this.LoadCaseTB.MinValue = data.LoadCaseLowerBound;
            this.LoadCaseTB.MaxValue = data.LoadCaseUpperBound;
            LoadCaseNameTB.ForbiddenChars = CommonConstants.InvalidDesignNameChars;
            // Flags a name as conflicting when it is null, empty or whitespace, ends with a
            // period, or starts with a space.
            LoadCaseNameTB.ConflictCriteria = (s) => { return string.IsNullOrWhiteSpace(s) || s.LastOrDefault() == '.' || s.FirstOrDefault() == ' '; };
        }

        #region event handler

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Pins the height to what the first layout produced, so only the width can change
            // afterwards.
            this.MinHeight = ActualHeight;
            this.MaxHeight = ActualHeight;
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
        #endregion

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            BrareRio.HelpViewingUtil.ShowFEAX("cmdref/utilities/load_pattern.html");
        }

        [System.Windows.Localizability(System.Windows.LocalizationCategory.NeverLocalize)]
        public sealed class LoadcaseAppendixBuilder : System.Windows.Data.IMultiValueConverter
        {
            public object Convert(object[] value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // A boxed double passes the double? test but null does not; value[1] is read as
                // the dialog data.
                if (value.Length == 2 && value[0] is double?)
                {
                    if ((value[0] as double?).HasValue)
                    {
                        int val = (int)Math.Round((value[0] as double?).Value, 0);
                        var dlgdata = value[1] as LoadDivisionDlgData;

                        if(dlgdata != null && dlgdata.LoadCaseCount > 1)
                        {
                            // With a start of 101 and a LoadCaseCount of 3, this yields "_101 ..
                            // _103".
                            return $"_{val} .. _{val + dlgdata.LoadCaseCount - 1}";
                        }
                        else
                        {
                            return $"_{val}";
                        }
                        
                    }
                }

                // Any other input returns "_" followed by the array's ToString text.
                return "_" + value; 
            }
            public object[] ConvertBack(object value, System.Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The binding is one-way only, so converting back throws.
                throw new NotSupportedException();
            }
        }




    }

}
