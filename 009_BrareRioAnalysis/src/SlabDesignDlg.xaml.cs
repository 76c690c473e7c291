// Slab design dialog (missing from the repo): plainest window written from its caller SlabDesignCmd.
using System;
using System.Windows;

namespace BrareRio.Analysis
{
    /// <summary>Edits a SlabDesignDlgData beside the slab preview.</summary>
    public partial class SlabDesignDlg : Window, IDisposable
    {
        public SlabDesignDlg(SlabDesignDlgData data, ISlabPreviewInteractive preview)
        {
            InitializeComponent();
            DataContext = data ?? throw new ArgumentNullException(nameof(data));
            PreviewHost.Content = preview?.UserControl;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>Releases the hosted preview control; the preview itself is disposed by its owner.</summary>
        public void Dispose()
        {
            PreviewHost.Content = null;
        }
    }
}
