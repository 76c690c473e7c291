/*
 * A WPF templated control that edits a multi-value string filter through a text box and a popup
 * list of checkable items. Typed text is split on the separator and matched against item texts,
 * exactly or with '*' wildcards, to check items; checked items are joined back into the text, or
 * replaced by TextAll when all are checked. A tri-state "select all" check box mirrors how many
 * items are checked and can check or uncheck them in bulk. Several suspend flags stop bulk updates
 * from re-entering the per-item and select-all handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace BrareRio.WPF
{
    public class FilterStringCombo : System.Windows.Controls.Control
    {

        /// <summary>
        /// Template part names; OnApplyTemplate looks each one up, and the handler wiring there
        /// assumes every part exists with the expected type.
        /// </summary>
        const string PART_Root = "PART_Root";
        Grid _partRoot;
        const string PART_Popup = "PART_Popup";
        System.Windows.Controls.Primitives.Popup _partPopup;
        const string PART_FilterItems = "PART_FilterItems";
        DataGrid _partFilterItems;
        const string PART_FilterAllSelect = "PART_FilterAllSelect";
        System.Windows.Controls.CheckBox _partFilterAllSelect;
        const string PART_TextBox = "PART_TextBox";
        TextBox _partTextBox;
        public TextBox PartTextBox { get { return _partTextBox; } }
        const string PART_PopupToggleButton = "PART_PopupToggleButton";
        System.Windows.Controls.Primitives.ToggleButton _partPopupToggleButton;
        const string PART_PopupCloseButton = "PART_PopupCloseButton";
        System.Windows.Controls.Button _partPopupCloseButton;

        /// <summary>
        /// One row of the popup list; Checked raises PropertyChanged only when its value actually
        /// changes, so reassigning the same value does not trigger a filter-string rebuild.
        /// </summary>
        public class FilterItem : System.ComponentModel.INotifyPropertyChanged
        {
            public string ItemText { get; set; } = string.Empty;
            bool _checked = true;
            public bool Checked
            {
                get { return _checked; }
                set
                {
                    if (value == _checked)
                        return;
                    _checked = value;
                    NotifyPropertyChanged(nameof(Checked));
                }
            }

            #region [rgion] INotifyPropertyChanged implementation.
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }
            #endregion
        }

        #region CommandProperties
        /// <summary>
        /// Text shown when every item is checked, and the text that AdjustFilterItemsToFilterString
        /// treats as "check all".
        /// </summary>
        public static readonly System.Windows.DependencyProperty TextAllProperty = System.Windows.DependencyProperty.Register(
            nameof(TextAll), typeof(string), typeof(FilterStringCombo), 
            new System.Windows.FrameworkPropertyMetadata("<all>", 
            System.Windows.FrameworkPropertyMetadataOptions.AffectsRender, OnTextAllPropertyChanged), ValidateTextAllProperty);
        public string TextAll
        {
            get { return (string)this.GetValue(TextAllProperty); }
            set { this.SetValue(TextAllProperty, value); }
        }

        private static void OnTextAllPropertyChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            FilterStringCombo fsc = obj as FilterStringCombo;
        }

        static bool ValidateTextAllProperty(object data)
        {
            return data is string;
        }

        /// <summary>
        /// Joins checked items as-is in BuildFilterString, but is trimmed before splitting typed
        /// text, so a separator of "; " still splits "a;b" into two entries.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FilterStringSeperatorProperty = System.Windows.DependencyProperty.Register(
            nameof(FilterStringSeperator), typeof(string), typeof(FilterStringCombo), 
            new System.Windows.FrameworkPropertyMetadata(";", 
            System.Windows.FrameworkPropertyMetadataOptions.AffectsRender, OnFilterStringSeperatorPropertyChanged), ValidateFilterStringSeperatorProperty);
        public string FilterStringSeperator
        {
            get { return (string)this.GetValue(FilterStringSeperatorProperty); }
            set { this.SetValue(FilterStringSeperatorProperty, value); }
        }

        private static void OnFilterStringSeperatorPropertyChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            FilterStringCombo fsc = obj as FilterStringCombo;
        }

        static bool ValidateFilterStringSeperatorProperty(object data)
        {
            return data is string;
        }
        #endregion

        public ObservableCollection<FilterItem> _filterItems = new ObservableCollection<FilterItem>();
        public ObservableCollection<FilterItem> FilterItems { get { return _filterItems; } set { } }

        static FilterStringCombo()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterStringCombo), new FrameworkPropertyMetadata(typeof(FilterStringCombo)));
        }

        /// <summary>
        /// Template bindings resolve against the control itself because DataContext is set to this.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _partRoot = this.GetTemplateChild(PART_Root) as Grid;
            _partPopup = this.GetTemplateChild(PART_Popup) as System.Windows.Controls.Primitives.Popup;
            _partFilterItems = this.GetTemplateChild(PART_FilterItems) as DataGrid;
            _partTextBox = this.GetTemplateChild(PART_TextBox) as TextBox;
            _partPopupToggleButton = this.GetTemplateChild(PART_PopupToggleButton) as System.Windows.Controls.Primitives.ToggleButton;
            _partFilterAllSelect = this.GetTemplateChild(PART_FilterAllSelect) as System.Windows.Controls.CheckBox;
            _partPopupCloseButton = this.GetTemplateChild(PART_PopupCloseButton) as System.Windows.Controls.Button;

            this.DataContext = this;

            _partPopup.Opened += OnPopupOpening;

            _partFilterAllSelect.Checked += OnFilterAllSelect_Checked;
            _partFilterAllSelect.Unchecked += OnFilterAllSelect_Checked;
            _partFilterAllSelect.Indeterminate += OnFilterAllSelect_Indeterminate;

            _partTextBox.GotKeyboardFocus += TextBox_GotKeyboardFocus;
            _partTextBox.Loaded += TextBox_Loaded;
            _partTextBox.LostFocus += TextBox_LostFocus;
            _partTextBox.MouseDoubleClick += Textbox_SelectAll;
            _partTextBox.PreviewMouseLeftButtonDown += Textbox_PreviewMouseLeftButtonDown;

            _partPopupCloseButton.Click += ClosePopupButton_Click;

            // The first column's cells get a double-click handler that narrows the selection to
            // the clicked row.
            Style cellStyle = new Style(typeof(DataGridCell));
            cellStyle.Setters.Add(new Setter(DataGridCell.MarginProperty, new Thickness(0)));
            cellStyle.Setters.Add(new EventSetter(DataGridCell.MouseDoubleClickEvent, new MouseButtonEventHandler(ItemCheckBox_DoubleClicked)));
            _partFilterItems.Columns[0].CellStyle = cellStyle;

            // The handlers are removed before being added so that reapplying the template does not
            // subscribe them twice.
            AttachWindow();
            this.Loaded -= FilterStringCombo_Loaded;
            this.Loaded += FilterStringCombo_Loaded;
            this.Unloaded -= FilterStringCombo_Unloaded;
            this.Unloaded += FilterStringCombo_Unloaded;
        }

        private Window _win;
        /// <summary>
        /// DetachWindow runs first so the control never keeps handlers on two windows, or on one
        /// window twice.
        /// </summary>
        private void AttachWindow()
        {
            DetachWindow();
            _win = System.Windows.Window.GetWindow(_partRoot);
            _win.LocationChanged += Win_LocationChanged;
            _win.PreviewMouseDown += Win_PreviewMouseDown;
            _win.Deactivated += Win_Deactivated;
        }
        private void DetachWindow()
        {
            if (null == _win)
                return;
            _win.LocationChanged -= Win_LocationChanged;
            _win.PreviewMouseDown -= Win_PreviewMouseDown;
            _win.Deactivated -= Win_Deactivated;
            _win = null;
        }
        private void FilterStringCombo_Loaded(object sender, RoutedEventArgs e)
        {
            AttachWindow();
        }
        private void FilterStringCombo_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachWindow();
        }

        /// <summary>
        /// Changing HorizontalOffset and restoring it makes the open popup recompute its position,
        /// so it follows the window when the window moves.
        /// </summary>
        private void Win_LocationChanged(object sender, EventArgs e)
        {
            if (_partPopup.IsOpen)
            {
                _partPopup.HorizontalOffset += 1;
                _partPopup.HorizontalOffset -= 1;
            }
        }

        /// <summary>
        /// A press anywhere in the window outside the popup, toggle button and text box closes the
        /// list; each close path here unchecks the toggle button rather than setting the popup's
        /// IsOpen.
        /// </summary>
        private void Win_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.ButtonState == MouseButtonState.Pressed) && _partPopup.IsOpen && !_partPopup.IsMouseOver && !_partPopupToggleButton.IsMouseOver && !_partTextBox.IsMouseOver)
            {
                _partPopupToggleButton.IsChecked = false;
            }
        }

        private void Win_Deactivated(object sender, EventArgs e)
        {
            _partPopupToggleButton.IsChecked = false;
        }

        #region Control Events
        /// <summary>
        /// Shows the initial filter text once the text box is loaded, e.g. "&lt;all&gt;" when all
        /// items start checked.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            _partTextBox.Text = BuildFilterString();
        }

        /// <summary>
        /// Focusing the text box for typing closes the list so the two editors are not used at
        /// once.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _partPopupToggleButton.IsChecked = false;
            (sender as TextBox)?.SelectAll();
        }

        /// <summary>
        /// Parses the typed text into checked items and then rebuilds the text from them,
        /// normalising it: with items "abc", "abd", "x", typing "ab*" becomes "abc;abd", and typing
        /// "abc;abd;x" becomes "&lt;all&gt;".
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            AdjustFilterItemsToFilterString();
            _partTextBox.Text = BuildFilterString();
        }

        private void Textbox_SelectAll(object sender, RoutedEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }

        /// <summary>
        /// The first click only focuses the box and is marked handled, so the select-all done in
        /// TextBox_GotKeyboardFocus is not undone by the click placing the caret.
        /// </summary>
        private void Textbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBox;
            if ((tb != null) && !tb.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tb.Focus();
            }
        }

        /// <summary>
        /// Set after the first opening, so each item's PropertyChanged is hooked at most once.
        /// </summary>
        bool _popupItemsInitialized = false;
        private void OnPopupOpening(object sender, EventArgs e)
        {
            // Moving focus off the text box lets TextBox_LostFocus apply any typed filter before
            // the list is shown.
            if (_partTextBox.IsFocused)
            {
                _partTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            }
            // Refreshes the select-all box here because bulk changes made elsewhere suspend
            // AdjustFilterAllSelect.
            AdjustFilterAllSelect();
            if (!_popupItemsInitialized)
            {
                foreach (var item in _filterItems)
                    item.PropertyChanged += OnFilterItem_Checked;
                _popupItemsInitialized = true;
            }
        }

        /// <summary>
        /// True while items are changed in bulk, so each item change does not rebuild the text box
        /// text.
        /// </summary>
        bool _suspendFilterItemCheckedCallback = false;
        /// <summary>
        /// Reacts to a single item being toggled by the user: the text and the select-all state
        /// follow the new checks.
        /// </summary>
        private void OnFilterItem_Checked(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_suspendFilterItemCheckedCallback)
                return;
            _partTextBox.Text = BuildFilterString();
            AdjustFilterAllSelect();
        }

        /// <summary>
        /// True during bulk edits, which set many items and leave the select-all box to be
        /// refreshed later.
        /// </summary>
        bool _suspendAdjustFilterAllSelect = false;
        /// <summary>
        /// Sets the select-all box from the checked count: none gives false, some gives the mixed
        /// null state, all gives true; e.g. 2 of 5 checked gives null with IsThreeState on.
        /// </summary>
        private void AdjustFilterAllSelect()
        {
            if (_suspendAdjustFilterAllSelect)
                return;
            // Blocks OnFilterAllSelect_Checked so that writing IsChecked here does not check or
            // uncheck every item.
            _suspendFilterAllCheckedCallback = true;
            int checkedItemsCount = _filterItems.Count(i => i.Checked);
            if (checkedItemsCount == 0)
            {
                _partFilterAllSelect.IsChecked = false;
                _partFilterAllSelect.IsThreeState = false;
            }
            else if (checkedItemsCount < _filterItems.Count)
            {
               _partFilterAllSelect.IsChecked = null;
                _partFilterAllSelect.IsThreeState = true;
            }
            else
            {
                _partFilterAllSelect.IsChecked = true;
                _partFilterAllSelect.IsThreeState = false;
            }
            // Records the mixed state explicitly so the next user toggle of the box is treated as
            // leaving it.
            _isFilterAllSelectIndeterminate = _partFilterAllSelect.IsChecked == null;
            _suspendFilterAllCheckedCallback = false;
        }

        /// <summary>
        /// Reused buffer, cleared on every call.
        /// </summary>
        private StringBuilder _sb = new StringBuilder(255);
        /// <summary>
        /// Joins the texts of checked items in list order: with A and C checked out of A, B, C and
        /// separator ";", the result is "A;C". None checked gives an empty string; all checked,
        /// including an empty list, gives TextAll.
        /// </summary>
        private string BuildFilterString()
        {
            _sb.Clear();
            int checkedItemsCount = 0;
            foreach (var item in _filterItems)
            {
                if (item.Checked)
                {
                    checkedItemsCount++;
                    if (checkedItemsCount > 1)
                        _sb.Append(FilterStringSeperator);
                    _sb.Append(item.ItemText);
                }
            }
            if (checkedItemsCount == _filterItems.Count)
                return TextAll;
            return _sb.ToString();
        }

        /// <summary>
        /// Maps the text box text onto the items: blank text unchecks all, text equal to TextAll
        /// checks all, anything else unchecks all and then checks each item matched by any entry.
        /// Always returns true.
        /// </summary>
        private bool AdjustFilterItemsToFilterString()
        {
            // Both flags suspend the per-item and select-all callbacks so that the unchecking and
            // rechecking does not rewrite the text box text while it is being applied.
            _suspendAdjustFilterAllSelect = true;
            _suspendFilterItemCheckedCallback = true;
            _partFilterItems.BeginEdit();

            if (string.IsNullOrWhiteSpace(_partTextBox.Text))
            {
                foreach (FilterItem fitem in _filterItems)
                {
                    fitem.Checked = false;
                }
            }
            else if (_partTextBox.Text == TextAll)
            {
                foreach (FilterItem fitem in _filterItems)
                {
                    fitem.Checked = true;
                }
            }
            else
            {
                string[] filterSeperators = { FilterStringSeperator.Trim() };
                // Empty entries are dropped, so "a;;b" yields two entries.
                var filterItems = _partTextBox.Text.Split(filterSeperators, StringSplitOptions.RemoveEmptyEntries);

                foreach (FilterItem fitem in _filterItems)
                {
                    fitem.Checked = false;
                }
                foreach (var item in filterItems)
                {
                    string itemTrimmed = item.Trim();
                    if (!string.IsNullOrWhiteSpace(itemTrimmed))
                    {
                        if (itemTrimmed.Contains('*'))
                        {
                            // A '*' entry becomes an anchored, case-insensitive pattern:
                            // Regex.Escape turns "ab*" into "ab\*", and the replacement makes
                            // "^ab.*$", which matches "abc" and "AB" but not "xab".
                            System.Text.RegularExpressions.Regex filterRegex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(itemTrimmed).Replace("\\*", ".*") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            foreach (FilterItem fitem in _filterItems)
                            {
                                if (filterRegex.IsMatch(fitem.ItemText))
                                    fitem.Checked = true;
                            }
                        }
                        else
                        {
                            foreach (FilterItem fitem in _filterItems)
                            {
                                // Entries without '*' must equal the whole item text, ignoring
                                // case under the current culture.
                                if (string.Compare(fitem.ItemText, itemTrimmed, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    fitem.Checked = true;
                            }
                        }
                    }
                }
            }

            _partFilterItems.CommitEdit();
            _suspendFilterItemCheckedCallback = false;
            _suspendAdjustFilterAllSelect = false;
            return true;
        }
        
        /// <summary>
        /// True while AdjustFilterAllSelect sets the box programmatically.
        /// </summary>
        bool _suspendFilterAllCheckedCallback = false;
        /// <summary>
        /// True while the select-all box shows the mixed state.
        /// </summary>
        bool _isFilterAllSelectIndeterminate = false;

        /// <summary>
        /// Handles both Checked and Unchecked: the items take the box's new value, all true or all
        /// false, and the text is rebuilt as TextAll or an empty string.
        /// </summary>
        private void OnFilterAllSelect_Checked(object sender, RoutedEventArgs e)
        {
            // avoid multiple called as depenent items are changed
            if (_suspendFilterAllCheckedCallback)
                return;

            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                // Leaving the mixed state is turned into "check all": clearing the flag and
                // setting IsChecked to true re-enters this handler, which then checks every item.
                if (_isFilterAllSelectIndeterminate)
                {
                    _isFilterAllSelectIndeterminate = false;
                    e.Handled = true;
                    cb.IsChecked = true;
                    return;
                }
                _suspendAdjustFilterAllSelect = true;
                _suspendFilterItemCheckedCallback = true;
                bool isChecked = cb.IsChecked == true;
                _partFilterItems.BeginEdit();
                foreach (FilterItem fitem in _filterItems)
                {
                    fitem.Checked = isChecked;
                }
                _partFilterItems.CommitEdit();

                _partTextBox.Text = BuildFilterString();
                _suspendFilterItemCheckedCallback = false;
                _suspendAdjustFilterAllSelect = false;
                _isFilterAllSelectIndeterminate = false;
                // With IsThreeState off, further clicks only alternate between checked and
                // unchecked until AdjustFilterAllSelect sees a partial selection again.
                cb.IsThreeState = false;
            }
        }

        /// <summary>
        /// Set whenever the box enters the mixed state, including through AdjustFilterAllSelect.
        /// </summary>
        private void OnFilterAllSelect_Indeterminate(object sender, RoutedEventArgs e)
        {
            _isFilterAllSelectIndeterminate = true;
        }

        private void ClosePopupButton_Click(object sender, RoutedEventArgs e)
        {
            _partPopupToggleButton.IsChecked = false;
        }

        /// <summary>
        /// Double-clicking a row leaves only the selected item checked, updates the text and closes
        /// the list. If no row is selected the exception is swallowed, and in every case the
        /// finally block restores both suspend flags; the select-all box is refreshed the next time
        /// the list opens.
        /// </summary>
        private void ItemCheckBox_DoubleClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                _suspendAdjustFilterAllSelect = true;
                _suspendFilterItemCheckedCallback = true;
                _partFilterItems.BeginEdit();
                foreach (FilterItem fitem in _filterItems)
                {
                    fitem.Checked = false;
                }
                (_partFilterItems.SelectedItem as FilterItem).Checked = true;
                _partFilterItems.CommitEdit();
                _partTextBox.Text = BuildFilterString();
                _partPopupToggleButton.IsChecked = false;
                return;
            }
            catch (Exception)
            { }
            finally
            {
                _suspendFilterItemCheckedCallback = false;
                _suspendAdjustFilterAllSelect = false;
            }
        }
        #endregion
    }
}
