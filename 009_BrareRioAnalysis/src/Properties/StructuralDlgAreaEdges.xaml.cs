/*
 * Modal window for editing an area's edges; its list shows copies of the edge view models. The
 * constructor points the WPF unit helpers at the active document's unit formatting. setData fills
 * the list and subscribes to each row's ControlChanged, and getData writes copies back keyed by
 * EdgeReference. Selecting rows highlights those edges in the document, and changing one row's
 * release combo applies the same index to the other selected rows. Callers call
 * initializeVisualization before showing the window and clearVisualization afterwards.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Analysis.Properties
{
    /// <summary>
    /// Structural dialog interaction logic for edges of area
    /// </summary>
    public partial class StructuralDlgAreaEdges : Window
    {
        private UIApplication m_app;
        private ObservableCollection<StructuralAreaEdgesViewModel> m_data;

        public StructuralDlgAreaEdges(UIApplication app)
        {
            // The unit providers are in place before InitializeComponent, so the XAML already has
            // document-based formatting and parsing when it loads.
            DocumentUnitHelper.Instance.Initialize(app.ActiveUIDocument.Document);
            WPF.UnitHelper.Instance.UnitSymbolProvider = DocumentUnitHelper.Instance.UnitSymbolCreator;
            WPF.UnitHelper.Instance.ValueStringProvider = DocumentUnitHelper.Instance.ValueStringFormatter;
            WPF.UnitHelper.Instance.ValueStringParser = DocumentUnitHelper.Instance.ValueStringParser;

            WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
            m_app = app;
            // Edits stay in these copies until getData is called, so the caller's dictionary is
            // untouched if the dialog is cancelled.
            m_data = new ObservableCollection<StructuralAreaEdgesViewModel>();
            listView_Edges.ItemsSource = m_data;
        }

        public void initializeVisualization()
        {
            StructuralAreaEdgesVisualizer.initialize(m_app.ActiveUIDocument);
        }

        public void clearVisualization()
        {
            StructuralAreaEdgesVisualizer.clear(m_app.ActiveUIDocument);
        }

        /// <summary>
        /// The dictionary keys are ignored; each value is copied, and only the copies get the
        /// ControlChanged handler.
        /// </summary>
        public void setData(Dictionary<string, StructuralAreaEdgesViewModel> data_items)
        {
            m_data.Clear();
            foreach (KeyValuePair<string, StructuralAreaEdgesViewModel> item in data_items)
            {
                m_data.Add(new StructuralAreaEdgesViewModel(item.Value));
            }
            foreach (StructuralAreaEdgesViewModel item in m_data)
            {
                item.ControlChanged += OnItemControlChanged;
            }
        }

        /// <summary>
        /// Rows are added with their EdgeReference as the key, so two rows with the same reference
        /// make Dictionary.Add throw ArgumentException.
        /// </summary>
        public void getData(ref Dictionary<string, StructuralAreaEdgesViewModel> data_items)
        {
            data_items.Clear();
            foreach (StructuralAreaEdgesViewModel item in m_data)
            {
                data_items.Add(item.EdgeReference, new StructuralAreaEdgesViewModel(item));
            }
        }

        /// <summary>
        /// Only "comboBox_Release" changes are spread. For example, with three rows selected,
        /// choosing index 2 on one sets index 2 on the other two. The sender is skipped, and it
        /// need not itself be selected.
        /// </summary>
        private void OnItemControlChanged(object sender, StructuralAreaEdgesViewModel.ControlChangedEventArgs e)
        {
            StructuralAreaEdgesViewModel sendingItem = sender as StructuralAreaEdgesViewModel;
            if (sendingItem == null)
            {
                return;
            }
            foreach (object selectedItem in listView_Edges.SelectedItems)
            {
                StructuralAreaEdgesViewModel edge = selectedItem as StructuralAreaEdgesViewModel;
                if (edge != null && !edge.Equals(sendingItem) && e.ControlName == "comboBox_Release")
                {
                    edge.SetComboSelectedIndex(sendingItem.ComboSelectedIndex);
                }
            }
        }

        private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView == null)
            {
                return;
            }
            System.Collections.IList selectedItems = listView.SelectedItems;
            // An empty selection returns early, so the highlight from the last selection stays in
            // place.
            if (selectedItems.Count == 0)
            {
                return;
            }
            List<string> selectedEdgeReferences = new List<string>();
            foreach (object obj in selectedItems)
            {
                StructuralAreaEdgesViewModel vm = obj as StructuralAreaEdgesViewModel;
                if (vm == null)
                {
                    continue;
                }
                selectedEdgeReferences.Add(vm.EdgeReference);
            }
            StructuralAreaEdgesVisualizer.highlightEdgesInSelection(m_app.ActiveUIDocument, selectedEdgeReferences);
        }

        private void OnButtonOKClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window; the caller writes back edges only when
            // it is true.
            this.DialogResult = true;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
        }
    }
}
