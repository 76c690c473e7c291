using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// The editor DesignCombination.InvokeEditor opens: the action type and formula of one
    /// combination over the load cases of the model; chosen load cases are marked in the model
    /// through the load case service.
    /// </summary>
    public partial class DesignCombinationEditDlg : Window
    {
        private readonly ILoadCaseService _lcUIService;
        private readonly CombinationRule.ActionTypeEnum _actionType;

        public DesignCombinationEditDlg(DesignCombination combination, IEnumerable<string> loadCaseStock, ILoadCaseService lcUIService)
        {
            _lcUIService = lcUIService;
            _actionType = combination.ActionType;
            WPF.OverrideCulture.InitializeComponent(this, this.InitializeComponent);
            Title = LocalResources.Instance.GetString("LCCOMB_EDITOR") + " " + combination.Name;
            // The types are listed by their short names, as load usages are named.
            ActionTypeCombo.ItemsSource = DesignCombination.GetSupportedActionTypes().Select(CombinationRule.ActionTypeToString).ToList();
            ActionTypeCombo.SelectedItem = CombinationRule.ActionTypeToString(combination.ActionType);
            FormulaText.Text = combination.Formula ?? string.Empty;
            LoadCaseList.ItemsSource = loadCaseStock?.ToList() ?? new List<string>();
        }

        public CombinationRule.ActionTypeEnum ActionType => ActionTypeCombo.SelectedItem is string t ? CombinationRule.ActionTypeFromString(t) : _actionType;
        public string Formula => FormulaText.Text;

        private void LoadCaseList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _lcUIService?.SignalLoadCasesSelected(LoadCaseList.SelectedItems.Cast<string>());
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
