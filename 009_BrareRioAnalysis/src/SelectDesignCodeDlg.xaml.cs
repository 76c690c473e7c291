using System.Windows;
using System.Windows.Markup;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Interaction logic for SelectDesignCodeDlg.xaml
    /// </summary>
    public partial class SelectDesignCodeDlg : Window, IComponentConnector
    {
        /// <summary>
        /// Constructor
        /// </summary>
		/// <param name="data">the SelectDesignCodeData</param>
        public SelectDesignCodeDlg(DesignCodeSelectionCtrlData data)
	    {
            // pass data context
            DataContext = data;
            
            // override current culture values
            WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);

	    }

        /// <summary>
        /// Called when ok button has been clicked
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set on a window opened with ShowDialog; setting it on a
            // window opened with Show throws.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Called when cancel button has been clicked
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // IsCancel in the XAML also lets Esc cancel the dialog.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Called when help-button has been clicked!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void BtnHelp_Click(object sender, RoutedEventArgs args)
        {
            // Both dialogs open the same help page.
            HelpViewingUtil.ShowFEAX("cmdref/analysis/start.html");
        }
    }
}
