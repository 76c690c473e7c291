/*
 * Provides the dialog side of the load nature mapping: a data object shared with the command, one
 * notifying row per load nature, the window, and a converter for the action combo boxes. The
 * window fills BrarerioActionPool with strings made of id, three spaces and title, while each row
 * keeps only the id. The converter turns a row's id back into a pool index, and the selection
 * handler splits the id off the chosen entry. Editing actions in the native manager rebuilds the
 * pool and blanks any row whose id is gone.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;

using Autodesk.Revit.DB.Structure;

using BrareRio;
using BrareRio.WPF;
using BrareRio.DB;

namespace BrareRio.Analysis
{
    /// <summary>
    /// ActionMappingCmd fills WorkCdb and Actions before showing the window, and reads ResetMapping
    /// and the edited Actions after OK.
    /// </summary>
    public class ActionMappingDialogData
    {
        public bool                                ResetMapping      { get; set; }
        public bool                                ActionsDirty      { get; set; }
        public ICdb                                WorkCdb           { get; set; }
        public System.Collections.Generic.List<ActionMappingItem> Actions { get; set; } = new System.Collections.Generic.List<ActionMappingItem>();
    }

    /// <summary>
    /// BrarerioActionName holds only the action id, the text before the first space of a pool
    /// entry.
    /// </summary>
    public class ActionMappingItem : System.ComponentModel.INotifyPropertyChanged
    {
        public LoadNature          RevitLoadNature;

        public string              RevitDocumentName    { get; set; } = string.Empty;
        public string              RevitLoadNatureName  { get; set; } = string.Empty;
        public string              BrarerioActionName   
        {
            get
            {
                return _brarerioActionName;
            }

            set
            {
                // Setting the current value again returns without raising PropertyChanged, so
                // bindings see no change.
                if (value == _brarerioActionName)
                {
                    return;
                }
                _brarerioActionName = value;
                NotifyPropertyChanged();
            }
        }
        private string              _brarerioActionName = string.Empty;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the change for BrarerioActionName even when the value is unchanged, which the
        /// setter would swallow; used after the pool is replaced so bindings on the name run again
        /// against the new entries.
        /// </summary>
        public void NotifyPropertyRefresh()
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("BrarerioActionName"));
        }
    }

    /// <summary>
    /// Interaction logic for ActionMappingDlg.xaml
    /// </summary>
    public partial class ActionMappingDlg : Window
    {
        /// <summary>
        /// An action with Id 12 and title Dead appears here as 12   Dead.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> BrarerioActionPool { get; private set; } = new System.Collections.ObjectModel.ObservableCollection<string>();

        public ActionMappingDlg(ActionMappingDialogData data)
        {
            if (data.WorkCdb == null)
            {
                throw new ArgumentException("Material Mapping Dialog requires an open cdb for work!");
            }

            var actionInfos = CdbActionHelper.getActions(data.WorkCdb);
            actionInfos.ForEach(a => BrarerioActionPool.Add(string.Format("{0}   {1}", a.Id, a.Title)));

            DataContext = data;

            // Called last, so the pool and DataContext are already set when the markup's bindings
            // are created.
            OverrideCulture.InitializeComponent(this, InitializeComponent);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // While the window still sizes to its content, column widths are left alone; after
            // that the third column is given a star width to take up the remaining space.
            if (SizeToContent == SizeToContent.WidthAndHeight)
            {
                return;
            }

            ActionMappingDataGrid.Columns[2].Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpViewingUtil.ShowFEAX("cmdref/mapping/load_natures.html");
        }

        private void Action_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // I switched to this convoluted logic because the relative action DataGridCells
            // are the default sender of the selection change events fired from the ComboBoxDataRender
            // for some reason they are nullable all of a sudden...
            // Workaround: Distribute the SelectionChanged event manually and ensure the data validity here
            // before resuming normal Dialog logic

            var combo = sender as ComboBox;
            var item = combo?.DataContext as ActionMappingItem;
            // Acts only when exactly one entry was added, so a selection change that only removes
            // an entry leaves the row's mapping untouched.
            if (combo != null && item != null && e.AddedItems.Count == 1)
            {
                // Only the first space-separated token is kept, so 12   Dead stores 12; an empty
                // entry gives no parts, and the name stays as it was.
                var parts = (e.AddedItems[0] as string).Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length > 0)
                {
                    item.BrarerioActionName = parts[0];
                }
            }
            e.Handled = true;
        }

        private void EditActionButton_Click(object sender, RoutedEventArgs e)
        {
            var data = DataContext as ActionMappingDialogData;
            if (data != null)
            {
                var ownerId = new WindowInteropHelper(this).EnsureHandle();
                NativeActionDialogs.OpenLoadCaseManger(ownerId, data.WorkCdb.Index);
                // Once the manager call returns, the pool is rebuilt from the work cdb so added,
                // renamed or deleted actions show up.
                var actionInfos = CdbActionHelper.getActions(data.WorkCdb);

                // replace entire action pool
                BrarerioActionPool.Clear();
                actionInfos.ForEach(a => BrarerioActionPool.Add(string.Format("{0}   {1}", a.Id, a.Title)));

                foreach (var item in data.Actions)
                {
                    // The trailing space makes the match exact on the id: the key 1 followed by a
                    // space does not match the entry 12   Dead.
                    string action_key = item.BrarerioActionName + " ";
                    string item_action = BrarerioActionPool.FirstOrDefault(s => s.StartsWith(action_key));

                    // check if action still exists, else invalidate it
                    if (item_action == null)
                    {
                        item.BrarerioActionName = string.Empty;
                    }
                    else
                    {
                        // important to refresh the UI
                        item.NotifyPropertyRefresh();
                    }
                }

                // tell the dialog that the mapping might have changed
                data.ActionsDirty = true;
            }
        }

        private void InvalidateActionMappingButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedAction = ActionMappingDataGrid.SelectedItem as ActionMappingItem;
            if (selectedAction != null)
            {
                selectedAction.BrarerioActionName = string.Empty;
            }
        }

        private void InvalidateAllActionMappingsButton_Click(object sender, RoutedEventArgs e)
        {
            var data = DataContext as ActionMappingDialogData;
            if (data != null)
            {
                // Every row is cleared; on OK, each empty name removes that nature's stored
                // mapping.
                data.Actions.ForEach(a => a.BrarerioActionName = string.Empty);
            }
        }
    }

    /// <summary>
    /// Finds the pool position of a row's action id, or returns -1 when the id is missing or the
    /// arguments don't fit. With id 12 and the pool 1   A, 12   B, the key 12 plus a space skips
    /// index 0 and stops at 1. A missing id runs the loop up to pool.Count and becomes -1.
    /// ObservableCollection derives from Collection, so the window's pool passes the type test.
    /// </summary>
    public sealed class ActionNameToListIndexConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.Length == 2 && value[0] is string && value[1] is Collection<string>)
            {
                var search_key = (value[0] as string) + " ";
                var pool       = value[1] as Collection<string>;
                int index = 0;
                foreach (var entry in pool)
                {
                    if (entry.StartsWith(search_key))
                    {
                        break;
                    }
                    index++;
                }

                if (index == pool.Count)
                {
                    index = -1;
                }
                return index;
            }
            return (int)(-1);
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the forward direction is supported; the selection handler writes the id back
            // instead.
            throw new NotSupportedException();
        }
    }
}
