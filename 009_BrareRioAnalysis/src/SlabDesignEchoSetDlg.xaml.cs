// Slab design results contents dialog (missing from the repo): plainest window written from its caller
// DesignResultPresetManagement.EditSlabDesignEchoSet.
using System;
using System.Windows;

namespace BrareRio.Analysis.UI
{
    /// <summary>Edits the output levels of a slab design result preset.</summary>
    public partial class SlabDesignEchoSetDlg : Window
    {
        public SlabDesignEchoSetDlg(SlabDesignResultContent content)
        {
            InitializeComponent();
            DataContext = content ?? throw new ArgumentException("Invalid parameters! Empty data not allowed!");
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
