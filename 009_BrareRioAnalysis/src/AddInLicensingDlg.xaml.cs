using System.Windows;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Choice of the licensing mode (RXA standalone or FEA extended). Written from its callers:
    /// AddInLicensing (settings) and AssemblyRunmodeProvider (asked at start, with "do not ask again").
    /// </summary>
    public partial class AddInLicensingDlg : Window
    {
        public AddInLicensingDlg(AddInLicensingData data, bool askedAtStart)
        {
            DataContext = data;
            WPF.OverrideCulture.InitializeComponent(this, this.InitializeComponent);
            // The "do not ask again" choice only means something when the dialog is shown at start.
            DoNotAskMeAgainCheck.Visibility = askedAtStart ? Visibility.Visible : Visibility.Collapsed;
            FeaRadio.IsChecked = !data.IsRXA;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
