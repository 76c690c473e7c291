/*
 * Lets the user pick one cross section from a list and confirm the choice. The constructor copies
 * the given items into CrossSections and makes the window its own data context, so the list binds
 * to that collection. After the dialog closes, the caller reads the choice through GetSelected. OK
 * or a double-click on an item sets DialogResult to true, and Cancel sets it to false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Interaction logic for CrossSectionChoiceDlg.xaml
    /// </summary>
    public partial class CrossSectionChoiceDlg : Window
    {
        /// <summary>
        /// Set by an item's preview mouse-down, then read and cleared by the list's mouse-up, so a
        /// click on empty list space can be told apart from a click on an item.
        /// </summary>
        private bool _itemhit = false;

        public ObservableCollection<CrossSectionChoiceItem> CrossSections { get; } = new ObservableCollection<CrossSectionChoiceItem>();

        public CrossSectionChoiceDlg(IEnumerable<CrossSectionChoiceItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (var c in items)
            {
                CrossSections.Add(c);
            }

            this.DataContext = this;

            BrareRio.WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
        }

        public CrossSectionChoiceItem GetSelected()
        {
            // Maps the list's index straight into CrossSections, so this relies on the list
            // showing that collection in its own order; -1 means nothing is selected.
            var index = CrossSectionsList.SelectedIndex;
            if (index <= -1)
            {
                return null;
            }
            else
            {
                return CrossSections.ElementAt(index);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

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

        }

        private void ListBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var listBox = sender as ListBox;
            if(listBox != null)
            {
                if(e.ClickCount == 1 && !_itemhit) // "== 1" only required by clicking empty list box
                {
                    listBox.SelectedIndex = -1;
                }

                _itemhit = false;
            }
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _itemhit = true;
        }

        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
