// The column design dialog (plainest form): written from its caller (ColumnDesignCmd), which opens it
// over the dialog data and the load case marker in a using block; the first commit lacks it.
using System;
using System.Windows;

namespace BrareRio.Analysis
{
    public partial class ColumnDesignDlg : Window, IDisposable
    {
        public ColumnDesignDlg(ColumnDesignDlgModel data, LoadCaseMarker marker)
        {
            InitializeComponent();
            DataContext = data;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public void Dispose()
        {
            DataContext = null;
        }
    }
}
