using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Editor of one load case combination over the given load cases (entries such as "G(2)").
    /// Written from its caller, CreateLoadCaseCombinationCmd: the cases chosen in the list are
    /// marked in the model through the load case service.
    /// </summary>
    public partial class LoadCaseCombinationEditDlg : Window
    {
        private readonly ILoadCaseService m_loadCaseService;

        public LoadCaseCombinationEditDlg(string combination, IEnumerable<string> loadCases, ILoadCaseService loadCaseService)
        {
            m_loadCaseService = loadCaseService;
            WPF.OverrideCulture.InitializeComponent(this, this.InitializeComponent);
            CombinationText.Text = combination ?? string.Empty;
            LoadCaseList.ItemsSource = loadCases?.ToList() ?? new List<string>();
        }

        /// <summary>The combination as edited.</summary>
        public string Combination => CombinationText.Text;

        private void LoadCaseList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_loadCaseService?.SignalLoadCasesSelected(LoadCaseList.SelectedItems.Cast<string>());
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
