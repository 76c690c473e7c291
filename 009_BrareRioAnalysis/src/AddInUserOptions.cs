/*
 * Lets the user choose the language of the analysis add-in and stores that choice. The command
 * reads the stored value from the registry and parses it to an int. It wraps the value in
 * AddInUserOptionsData, whose setter narrows it to -1, 0, 1, 2 or 6. That object becomes the
 * DataContext of AddInUserOptionsDlg, where LanguageToSelectedIndex maps the stored code to a
 * combo box index and back. Only when the dialog closes with OK and the code differs from what was
 * read does the command notify the user, write the new code and reload the culture.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BrareRio.Analysis
{
    #region using directives

    using System;
    using System.Windows.Controls;

    #endregion

    //------------------------------------------------------------------------------------------------------------------------------------
    public class AddInUserOptionsData : INotifyPropertyChanged
    {
        //------------
        // variables
        //
        private int _feaxLanguage = -1;

        //------------
        // properties
        //
        public int FeaxLanguage
        {
            get { return _feaxLanguage; }
            set
            {
                // An equal value returns before any notification, so binding the same index again
                // raises no PropertyChanged.
                if (value == _feaxLanguage)
                {
                    return;
                }
                else if (value < -1 || (value > 2 && value != 6))
                {
                    // Values below -1 or above 2, other than 6, fall back to -1; for example, 5
                    // becomes -1. The event is still raised in this case, even when the field
                    // already held -1.
                    _feaxLanguage = -1;
                }
                else
                {
                    _feaxLanguage = value;
                }

                NotifyPropertyChanged("FeaxLanguage");
            }
        }

        //------------
        // events
        //
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; when there are no subscribers, the call does
        /// nothing.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


    // convert language int to int for use as index in language combo box
    //
    [Localizability(LocalizationCategory.NeverLocalize)]
    public sealed class LanguageToSelectedIndex : IValueConverter
    {
        /// <summary>
        /// Maps a stored code to a combo box index: -1..2 give 0..3 (for example, 1 gives 2) and 6
        /// gives 4. Any other int gives 0, and a value that is not an int gives -1.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int?)
            {
                var val = (value as int?).Value;
                switch (val)
                {
                    case -1: // fall through
                    case 0:  // fall through
                    case 1:  // fall through
                    case 2:
                        return val + 1;
                    case 6:
                        return 4;
                    default:
                        return 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Reverses Convert: index 0..3 gives -1..2 (for example, 3 gives 2) and 4 gives 6. Other
        /// ints and null give -1, and a non-null value that is not an int throws ArgumentException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return -1;
            }
            else if (value is int?)
            {
                var val = (value as int?).Value;
                switch (val)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        return val - 1;
                    case 4:
                        return 6;
                    default:
                        return -1;
                }
            }

            throw new ArgumentException();
        }
    }
}

namespace BrareRio.Analysis
{
    //------------------------------------------------------------------------------------------------------------------------------------
    /// <summary>
    /// Interaction logic for AddInUserOptionsDlg.xaml
    /// </summary>
    public partial class AddInUserOptionsDlg : Window
    {
        //------------
        // ctor
        //
        public AddInUserOptionsDlg(AddInUserOptionsData data)
        {
            // The data is set as DataContext before the XAML is loaded, so bindings resolve
            // against it as soon as the controls are created.
            DataContext = data;

            WPF.OverrideCulture.InitializeComponent(this, this.InitializeComponent);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The DialogResult set here is what ShowDialog returns to the command; false makes the
            // command skip the comparison and the save.
            DialogResult = false;
            Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // A true result lets the command compare the chosen language with the stored one and
            // save it if it changed.
            DialogResult = true;
            Close();
        }
    }
}

namespace BrareRio.Analysis
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Analysis.UI;
    using BrareRio.WPF;

    //------------------------------------------------------------------------------------------------------------------------------------
    [Transaction(TransactionMode.Manual)]
    public class AddInUserOptions : AnalysisCommand
    {
        protected override Autodesk.Revit.UI.Result subExecute(Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, ElementSet element_set)
        {
            try
            {
                int revitLanguageAddInValue;

                // get current feax language setting and create data for dialog
                //
                if (!int.TryParse(BrareRio.Registry.readBrarerioLanguage(BrareRio.ResourceProvider.RevitAddin.AnalysisAndDesign), out revitLanguageAddInValue))
                {
                    // A missing or unparsable value counts as -1. Because the setter narrows the
                    // value, a stored 5 reaches the dialog as -1, so OK then differs from 5 and
                    // writes -1.
                    revitLanguageAddInValue = -1;
                }
                var data = new AddInUserOptionsData()
                {
                    FeaxLanguage = revitLanguageAddInValue
                };

                // open "add-in user options" dialog
                //
                var dlg = new AddInUserOptionsDlg(data);
                BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(dlg);
        
                // The dialog is owned by the Revit main window and placed relative to that
                // window's top-left corner.
                WindowPlacingManager.Instance.Manage(dlg, cmdData.Application.MainWindowExtents.Left, cmdData.Application.MainWindowExtents.Top);
                bool? res = dlg.ShowDialog();

                // check if language setting has been changed - if yes: write setting to cfg and inform user
                //
                if (res == true && data.FeaxLanguage != revitLanguageAddInValue)
                {
                    // give notification that a restart is needed
                    //
                    MessageBox.notification("STR_NOTIFICATION", "FEAX_ALERT_NEEDS_RESTART_OF_REVIT");

                    // write new value into cfg
                    //
                    BrareRio.Registry.writeBrarerioLanguage(BrareRio.ResourceProvider.RevitAddin.AnalysisAndDesign, data.FeaxLanguage);

                    // access the overriden culture and check if it has changed
                    //
                    LocalResources.Instance.ReinitializeCulture();
                    // If no override culture is configured, the thread's current UI culture is
                    // used instead.
                    OverrideCulture.Instance = BrareRio.ResourceProvider.getOverrideCulture(BrareRio.ResourceProvider.RevitAddin.AnalysisAndDesign) ?? System.Threading.Thread.CurrentThread.CurrentUICulture;
                }
            }
            catch
            {
                // Any exception, whether from the registry, the dialog or the culture reload, ends
                // the command as Failed without rethrowing.
                return Autodesk.Revit.UI.Result.Failed; // failure
            }

            return Autodesk.Revit.UI.Result.Succeeded; // success
        }
    }
}
