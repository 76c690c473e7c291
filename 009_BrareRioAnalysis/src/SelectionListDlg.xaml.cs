using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Lets the user pick any number of entries from a list of names; callers may add option
    /// controls to OptionPanel.
    /// </summary>
    public partial class SelectionListDlg : Window
    {
        public SelectionListDlg(string title, List<string> items)
        {
            InitializeComponent();
            Title = title;
            LbxItems.ItemsSource = items;
        }

        /// <summary>The entries selected when the dialog was confirmed, in list order.</summary>
        public List<string> Selection { get; private set; } = new List<string>();

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Selection = LbxItems.Items.Cast<string>().Where(i => LbxItems.SelectedItems.Contains(i)).ToList();
            DialogResult = true;
        }
    }
}
