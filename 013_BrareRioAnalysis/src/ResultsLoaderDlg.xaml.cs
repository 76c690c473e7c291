/*
 * Shows a progress value and status text while results load, and passes a Cancel click on to
 * whatever CancellationTokenSource the caller assigned.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Analysis
{
    public partial class ResultsLoaderDlg : Window
    {
        public CancellationTokenSource CancelTokenSource { get; set; }

        public ResultsLoaderDlg()
        {
            WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
        }

        public void UpdatePercentage(int n)
        {
            PBar.Value = n;
        }

        public void UpdateInfo(string info)
        {
            TBlock.Text = info;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // With no token source assigned, the click is ignored. Cancel only signals the token
            // and does not close the dialog here.
            if(CancelTokenSource != null)
            {
                CancelTokenSource.Cancel();
            }
        }
    }
}
