/*
 * WPF user control that edits one ImportItem, which also serves as its DataContext; the item is
 * either passed in or built from a name, target, code and pack names. The load-case list is filled
 * from a database file through a CdbSelectionManager, and it is refilled whenever the file combo
 * box changes. The check box handlers add or clear ImportCode flags on the item, and the import
 * check box raises setImageEvent with the item's name. A file dialog lets the user add further
 * .cdb paths to the combo box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using BrareRio.Revit.Reinforcement;
using System.Windows.Media;
using CDB = BrareRio.Revit.Reinforcement.CdbSelectionManager;
using System.Windows.Controls.Primitives;

namespace BrareRio.Analysis.Import.Dialogs
{
    /// <summary>
    /// Interaction logic for AnalisysControl.xaml
    /// </summary>
    public partial class AnalysisControl : UserControl
    {
        /// <summary>
        /// Set only in the constructors and bound as the DataContext, so the XAML bindings read and
        /// write this same object.
        /// </summary>
        public ImportItem ImportItem { get; private set; }

        /// <summary>
        /// Raised with the item's name and the new check state when the import check box changes;
        /// nothing is raised while no handler is attached.
        /// </summary>
        public event setImageImport setImageEvent;
        public delegate void setImageImport(string name, bool isChecked);

        public AnalysisControl(ImportItem item)
        {
            InitializeComponent();
            ImportItem = item;
            DataContext = ImportItem;
        }

        public AnalysisControl(string name, string target, bool isEnable, ImportCode code, IEnumerable<string> packNames, string basePath = "")
        {
            InitializeComponent();
            // A null or empty basePath both become string.Empty, so later IsNullOrEmpty checks
            // treat them alike.
            ImportItem = new ImportItem(packNames) 
                {
                Name = name, Target = target, IsEnable = isEnable, Code = code,
                BasePath = (string.IsNullOrEmpty(basePath)) ? string.Empty : basePath
            };
            DataContext = ImportItem;
        }
        public AnalysisControl(IEnumerable<string> packNames)
        {
            InitializeComponent();
            ImportItem = new ImportItem(packNames);
            DataContext = ImportItem;
        }

        /// <summary>
        /// Rebuilds the list from the load cases of cdbPath, showing each as Id::Name (for example
        /// 3::Dead load) and keeping the Id as DataContext. A null selectedLC selects every case,
        /// while a list selects only the cases whose Id it contains. If nothing matches, the first
        /// item is selected so that SelectedIndex is valid for the scroll at the end.
        /// </summary>
        public void setLoadCasesCDB(string cdbPath, CDB cdbManager, List<int> selectedLC = null)
        {
            ListBox_01.Items.Clear();
            // The manager must point at the file before getLoadCases, which reads from the
            // selected database.
            cdbManager.setSelectedCdb(cdbPath);
            List<CdbLoadCase> lcItems = cdbManager.getLoadCases();
            // With no load cases the list stays empty, and the scroll below, which needs an item,
            // is skipped.
            if (lcItems.Count == 0)
            {
                return;
            }
            bool isItemSelected = false;
            foreach (CdbLoadCase item in lcItems)
            {
                ListBoxItem tmp = new ListBoxItem
                {
                    Content = item.Id + "::" + item.Name,
                    DataContext = item.Id,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(10, 0, 10, 0),
                };
                if (selectedLC == null || selectedLC.Contains(item.Id))
                {
                    tmp.IsSelected = true;
                    isItemSelected = true;
                }
                ListBox_01.Items.Add(tmp);
            }
            if (!isItemSelected)
            {
                ListBox_01.SelectedIndex = 0;
            }
            ListBox_01.ScrollIntoView(ListBox_01.Items[ListBox_01.SelectedIndex]);
        }
        /// <summary>
        /// Builds a fresh manager on the active Revit document for each call.
        /// </summary>
        public void setLoadCasesCDB(string cdbPath, List<int> selectedDC)
        {
            CDB Cdb_Manager = new CDB(BrareRio.Application.Instance.RevitDocument);
            setLoadCasesCDB(cdbPath, Cdb_Manager, selectedDC);
        }
        /// <summary>
        /// Passes an empty list, so no Id matches and the first load case of the newly chosen file
        /// is selected.
        /// </summary>
        protected void OnSelectionChange_cdb(object sender, SelectionChangedEventArgs args)
        {
            var selectedCB = sender as ComboBox;
            setLoadCasesCDB((selectedCB.SelectedItem as ComboBoxItem).Content.ToString(), new List<int>());
        }
        private void OnCheck_Import(object sender, RoutedEventArgs e)
        {
            if (ImportItem != null && setImageEvent != null)
            {
                setImageEvent(ImportItem.Name, true);
            }
        }
        private void OnUncheck_Import(object sender, RoutedEventArgs e)
        {
            if (ImportItem != null && setImageEvent != null)
            {
                setImageEvent(ImportItem.Name, false);
            }
        }
        /// <summary>
        /// Adds the SectionForcesWithReactions flags to Code without touching its other bits.
        /// </summary>
        private void OnCheck_Forces(object sender, RoutedEventArgs e)
        {
            if (ImportItem != null)
            {
                ImportItem.Code |= ImportCode.SectionForcesWithReactions;
            }
        }
        /// <summary>
        /// Clears every bit of the SectionForcesAll mask from Code and leaves all other flags as
        /// they were; the displacement handlers below work the same way with DispRot and DispAll.
        /// </summary>
        private void OnUncheck_Forces(object sender, RoutedEventArgs e)
        {
            if (ImportItem != null)
            {
                ImportItem.Code &= ~ImportCode.SectionForcesAll;
            }
        }
        private void OnCheck_Displacements(object sender, RoutedEventArgs e)
        {
            if (ImportItem != null)
            {
                ImportItem.Code |= ImportCode.DispRot;
            }
        }
        private void OnUncheck_Displacements(object sender, RoutedEventArgs e)
        {
            if (ImportItem != null)
            {
                ImportItem.Code &= ~ImportCode.DispAll;
            }
        }

        /// <summary>
        /// The dialog opens in the folder of the first listed file, or in the folder of
        /// ImportItem.BasePath when the combo box is empty. For example, D:\runs\a.cdb gives
        /// D:\runs. A cancelled dialog adds nothing.
        /// </summary>
        protected void OnClick_addCdb(object sender, EventArgs e)
        {
            if (ComboBox_01 == null || ComboBox_01.Items == null)
            {
                return;
            }
            var sourcePath = ComboBox_01.HasItems ? (ComboBox_01.Items.GetItemAt(0) as ComboBoxItem).Content as string : ImportItem.BasePath;
            var basePath = string.IsNullOrEmpty(sourcePath) ? string.Empty : Path.GetDirectoryName(sourcePath);
            
            if (!openCDBDialog(basePath, out string fileName))
            {
                return;
            }

            ComboBoxItem fileAdd = ImportResultsWindow.generateComboBoxItemForString(fileName, true);
            ComboBox_01.Items.Add(fileAdd);
        }

        /// <summary>
        /// ShowDialog returns a nullable bool, and null and false both count as a cancel, which
        /// yields false and an empty fileName.
        /// </summary>
        internal static bool openCDBDialog(string basePath, out string fileName)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.InitialDirectory = basePath;
            dialog.DefaultExt = ".cdb";
            dialog.Filter = "BrareRio Database |*.cdb";

            var retVal = dialog.ShowDialog();

            fileName = (retVal ?? false) ? dialog.FileName : string.Empty;
            return retVal ?? false;
        }
    }
}
