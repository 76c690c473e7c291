/*
 * Code-behind for a WPF dialog that manages the list of design load combinations held by the
 * LoadCombinationAdminDlgData object set as DataContext. Buttons and double-clicks create, copy,
 * edit, rename and remove entries by changing data.LoadCombinations directly. Edits go through
 * DesignCombination.InvokeEditor and renames go through ChangeValueDlg. New and copied
 * combinations get the lowest free number from 3001 upward. The caller reads the outcome from
 * DialogResult, set by OK or Cancel.
 */
using BrareRio.Analysis.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using BrareRio.WPF;
using System.Windows.Controls;
namespace BrareRio.Analysis.UI
{
    public partial class LoadCombinationAdminDlg : Window
    {
#region Members
        /// <summary>
        /// Faster access to load case UI service. 
        /// </summary>
        private ILoadCaseService _lcUIService;

        /// <summary>
        /// Filled once in the constructor from DesignCombination.GetSupportedActionTypes and
        /// exposed through ActionTypePool.
        /// </summary>
        private IEnumerable<CombinationRule.ActionTypeEnum> _actionTypePool;
        public IEnumerable<CombinationRule.ActionTypeEnum> ActionTypePool
        {
            get { return _actionTypePool;}
            set
            {   _actionTypePool = value;                
            }
        }
    #endregion Members

        #region Construction
        /// <summary>
        /// Construction with all values that neeed to be filled by the code using this dialog.
        /// </summary>
        /// <param name="data">Data that is to be shown or used to fill the controls of this dialog</param>
        /// <param name="lcUIService">Needed for access to user defined load combination</param>
        public LoadCombinationAdminDlg (LoadCombinationAdminDlgData data, ILoadCaseService lcUIService)
		{
            // Kept only so it can be passed to DesignCombination.InvokeEditor when a combination
            // is edited or created.
            _lcUIService = lcUIService;
            _actionTypePool = DesignCombination.GetSupportedActionTypes();

            // Set before the XAML is loaded so bindings resolve against the data. Every handler
            // later reads it back through "DataContext as LoadCombinationAdminDlgData" and does
            // nothing if that cast gives null.
            DataContext = data;

			// XAML loading runs through OverrideCulture.InitializeComponent, which receives the
			// generated InitializeComponent as a callback. The PART_ controls used by the handlers
			// are assigned only once this has run.
			OverrideCulture.InitializeComponent (this, InitializeComponent);
        }
#endregion Construction

#region Event handling
        private void Window_Loaded (object sender, RoutedEventArgs e)
        {
            // Clears any initial selection, so no row is acted on until the user picks one.
            PART_CombinationDataGrid.SelectedIndex = -1;
        }


        private void Window_SizeChanged (object sender, System.Windows.SizeChangedEventArgs e)
        {
        }
#endregion

        /// <summary>
        /// Returns the lowest number at or above 3001 that no combination uses. For example,
        /// existing numbers {3001, 3002, 3005} give 3003. If there is no data or the list is empty,
        /// it returns 3001.
        /// </summary>
        private int GetNextFreeNumber ()
        {
            int num = 3001;
             LoadCombinationAdminDlgData data = DataContext as LoadCombinationAdminDlgData;
            if (data != null && data.LoadCombinations.Count > 0)
            {
                try
                {
                    // The set removes duplicate numbers and allows cheap Contains checks while the
                    // candidate is stepped upward.
                    SortedSet<int> existingUdCombinationNumbers = new SortedSet<int>(data.LoadCombinations.Select(lc => lc.Number));
                    while (existingUdCombinationNumbers.Contains(num))
                    {
                        ++num;
                    }
                }
                catch (System.Exception) // fallback way 
                {
                    // If the scan throws, the result is the highest existing number plus one. For
                    // example, {3001, 3007} gives 3008, so gaps are not reused.
                    num = data.LoadCombinations.Max(lc => lc.Number) + 1;
                }
            }
            return num;
        }

        /// <summary>
        /// Edit and Rename are enabled only when exactly one row is selected and that row is an
        /// unprotected DesignCombination. Multiple selection or any other item type disables both.
        /// The null checks guard against this handler running before the buttons are created.
        /// </summary>
        private void CombinationDataGrid_SelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            bool canEdit = false;
            DataGrid grid = sender as DataGrid;
            if (grid != null && grid.SelectedItems.Count == 1)
            {
                DesignCombination combination = grid.SelectedItem as DesignCombination;
                if (combination != null)
                    canEdit = !combination.IsProtected;
            }

            if (PART_EditBtn != null)
                PART_EditBtn.IsEnabled = canEdit;
            if (PART_RenameBtn != null)
                PART_RenameBtn.IsEnabled = canEdit;

        }

        /// <summary>
        /// Adds a copy of the selected combination without opening the editor. The copy gets the
        /// next free number as its Id and the default name "BrareRio &lt;number&gt;". Its
        /// Designation is the source's Formula and its ActionType is the source's. Each factor is
        /// rebuilt as a new CombinationFactor, so the copy's factor list is separate from the
        /// source's.
        /// </summary>
        private void OnCopyUserDefCombinationButton_Click (object sender, RoutedEventArgs e)
        {
            LoadCombinationAdminDlgData data = DataContext as LoadCombinationAdminDlgData;
            if (data != null)
            {
                DesignCombination ud_selItem = PART_CombinationDataGrid.SelectedItem as DesignCombination;
                if (ud_selItem != null)
                {
                    int num = GetNextFreeNumber ();
                    DesignCombination newOne = new DesignCombination (
                        new CombinationRule ()
                        {
                            Id = num,
                            Designation = string.Copy (ud_selItem.Formula),
                            ActionType = ud_selItem.ActionType,
                            Factors = new List<CombinationFactor> (
                                ud_selItem.Factors.Select (f => new CombinationFactor (f.LoadCaseNumber, f.Factor, f.Psi2)))
                        });
                    newOne.Name = "BrareRio " + num.ToString ();
                    newOne.IsNew = true;

                    data.LoadCombinations.Add (newOne);
                }
            }
        }

        private void OnRenameCombination_Click (object sender, RoutedEventArgs e)
        {
            DesignCombination ud_selItem = PART_CombinationDataGrid.SelectedItem as DesignCombination;
            if (ud_selItem != null)
                RenameCombination (ud_selItem);
        }
        /// <summary>
        /// Before opening ChangeValueDlg, the names of all other combinations are collected as
        /// ConflictTexts, plus OtherLoadCombinationNames when that is set. Entries are excluded by
        /// name, so an entry that shares the current name is left out of the list. A blank or
        /// unchanged result is ignored. Otherwise the first entry whose name matches the old name
        /// is renamed, not necessarily the object that was passed in.
        /// </summary>
        private void RenameCombination (DesignCombination combination)
        {
            LoadCombinationAdminDlgData data = DataContext as LoadCombinationAdminDlgData;
            if (data != null)
            {
                ChangeValueDlg dlg =
                    new ChangeValueDlg (LocalResources.Instance.GetString ("LCCOMB_RENAME_DLG_TITLE"), combination.Name, string.Copy (combination.Name), LocalResources.Instance.GetString ("LCCOMB_RENAME_CURRENT_NAME"), LocalResources.Instance.GetString ("LCCOMB_RENAME_NEW_NAME"))
                    { Owner = this };
                if (data.OtherLoadCombinationNames != null)
                {
                    dlg.ConflictTexts = data.LoadCombinations.Where (lc => lc.Name != combination.Name).Select (lc => lc.Name).Concat (data.OtherLoadCombinationNames).ToArray ();
                }
                else
                {
                    dlg.ConflictTexts = data.LoadCombinations.Where (lc => lc.Name != combination.Name).Select (lc => lc.Name).ToArray ();
                }

                WindowPlacingManager.Instance.Manage (dlg);
                if (dlg.ShowDialog () == true)
                {
                    if (!string.IsNullOrWhiteSpace (dlg.NewValue) && dlg.NewValue != combination.Name)
                    {
                        DesignCombination ud_rename = data.LoadCombinations.FirstOrDefault (lc => lc.Name == combination.Name);
                        if (ud_rename != null)
                            ud_rename.Name = dlg.NewValue;
                    }
                }
            }
        }


        private void OnEditCombination_Click (object sender, RoutedEventArgs e)
        {
            DesignCombination ud_selItem = PART_CombinationDataGrid.SelectedItem as DesignCombination;
            if (ud_selItem != null)
                EditCombination (ud_selItem);
        }
        /// <summary>
        /// When the editor confirms, its result object replaces the original at the same index in
        /// the list. If the original is no longer in the list, nothing happens. If the formula
        /// changed and the original has IsPartOf set, a warning must be confirmed first; declining
        /// it discards the edit.
        /// </summary>
        private void EditCombination (DesignCombination combination)
        {
            LoadCombinationAdminDlgData data = DataContext as LoadCombinationAdminDlgData;
            DesignCombination result;
            if (data != null && DesignCombination.InvokeEditor (combination, data.LoadCaseStock, _lcUIService, this, out result))
            {
                int i = data.LoadCombinations.IndexOf (combination);
                if (i < 0)
                    return;

                bool okayToContinue = true;
                if (data.LoadCombinations[i].Formula != result.Formula
                    && data.LoadCombinations[i].IsPartOf)
                {
                    WarningBox warning_dlg = new WarningBox (
                        LocalResources.Instance.GetString ("STR_WARNING"),
                        LocalResources.Instance.GetString ("LCCOMB_WARNING_REFERENCED_LC_MODIFIED") + "\n", true)
                    { Owner = this };
                    okayToContinue = warning_dlg.ShowDialog () == true;
                }
                if (okayToContinue)
                    data.LoadCombinations[i] = result;
            }
        }

        /// <summary>
        /// Starts from an empty rule of action type LC with the next free number, then opens the
        /// editor. Only the edited result is added, and only when the editor confirms. Cancelling
        /// leaves the list unchanged and the number stays free.
        /// </summary>
        private void OnNewUserDefCombinationButton_Click (object sender, RoutedEventArgs e)
        {
            LoadCombinationAdminDlgData data = DataContext as LoadCombinationAdminDlgData;
            if (data != null)
            {
                if (data.LoadCombinations == null)
                    return;

                int num = GetNextFreeNumber ();
                DesignCombination newOne = new DesignCombination (
                    new CombinationRule ()
                    {
                        Id = num,
                        ActionType = CombinationRule.ActionTypeEnum.LC,
                        Designation = string.Empty,
                        Factors = new List<CombinationFactor> ()
                    });
                // The default name is built from the number, e.g. 3003 gives "BrareRio 3003".
                newOne.Name = "BrareRio " + num.ToString ();
                newOne.IsNew = true;

                DesignCombination editedResult;
                if (DesignCombination.InvokeEditor (newOne, data.LoadCaseStock, _lcUIService, this, out editedResult))
                {
                    data.LoadCombinations.Add (editedResult);
                }
            }
        }

        /// <summary>
        /// Removes only SelectedItem, which is the first selected row even when several rows are
        /// selected.
        /// </summary>
        private void OnRemoveUserDefCombinationButton_Click (object sender, RoutedEventArgs e)
        {
            LoadCombinationAdminDlgData data = DataContext as LoadCombinationAdminDlgData;
            if (data != null)
            {
                if (data.LoadCombinations == null || PART_CombinationDataGrid.SelectedIndex < 0)
                    return;

                DesignCombination ud_selItem = PART_CombinationDataGrid.SelectedItem as DesignCombination;
                if (ud_selItem != null)
                    data.LoadCombinations.Remove (ud_selItem);
            }
        }

        /// <summary>
        /// Double-clicking a row does not go through the button enabling, so protection is checked
        /// here. A protected row shows its ProtectionReason, or a generic localized text when that
        /// reason is empty. Any other row opens the editor.
        /// </summary>
        private void OnUserDefCombDataGrid_MouseDoubleClick (object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LoadCombinationAdminDlgData data = DataContext as LoadCombinationAdminDlgData;
            if (data != null)
            {
                if (data.LoadCombinations == null || PART_CombinationDataGrid.SelectedIndex < 0)
                    return;

                DesignCombination ud_selItem = PART_CombinationDataGrid.SelectedItem as DesignCombination;
                if (ud_selItem != null)
                {
                    if (ud_selItem.IsProtected)
                    {
                        string text = string.IsNullOrEmpty (ud_selItem.ProtectionReason)
                            ? LocalResources.Instance.GetString ("LCCOMB_NOT_EDITABLE")
                            : ud_selItem.ProtectionReason;
                        // The info box is owned by the nearest Window ancestor found by
                        // VisualHelper.
                        var box = new InfoBox ("", text) { Owner = VisualHelper.GetVisualParent<Window> (this) };
                        box.ShowDialog ();
                    }
                    else
                    {
                        EditCombination (ud_selItem);
                    }
                }
            }
        }

        /// <summary>
        /// Double-clicking the name cell renames the selected row through the same
        /// RenameCombination path as the Rename button.
        /// </summary>
        private void OnRevitName_MouseDoubleClick (object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(PART_CombinationDataGrid.SelectedIndex < 0)
                return;
            DesignCombination ud_selItem = PART_CombinationDataGrid.SelectedItem as DesignCombination;
            if (ud_selItem != null)
                RenameCombination (ud_selItem);
        }

     

        /// <summary>
        /// Setting DialogResult tells the caller that the changes to data.LoadCombinations are
        /// accepted. Cancel sets it to false, and the collection changes made here remain in the
        /// data object.
        /// </summary>
        private void OkButton_Click (object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close ();
        }

        private void CancelButton_Click (object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close ();
        }
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // The fixed relative help page opens only when a HelpPageViewer delegate has been set.
            if (LocalResources.Instance.HelpPageViewer != null)
                LocalResources.Instance.HelpPageViewer("cmdref/utilities/load_combinations.html");
        }
    } // LoadCombinationAdminDlg : Window
}
