/*
 * A WPF user control that edits a structural line's properties. setData pushes the three release
 * settings into child controls, syncs the design manager's selection by element count, then binds
 * the view model as DataContext; getData copies the releases back. The design combo is refilled
 * with sorted column design names each time it opens, and its typed text is limited in length and
 * characters. On focus loss, an invalid name brings back the text captured at focus gain and shows
 * a tooltip that a one-shot timer closes. Other handlers flag edits on the view model, filter
 * integer input, select placeholder text on focus, and align the release controls' first column
 * with a label.
 */
using BrareRio.Analysis.UI;
using BrareRio.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BrareRio.Analysis.Properties
{
    /// <summary>
    /// Interaction logic for StructuralDlgLine.xaml
    /// </summary>
    public partial class StructuralDlgLine : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Bound as the design combo's ItemsSource in OnUserControl_Initialized; cleared and
        /// refilled on every drop-down open.
        /// </summary>
        public ObservableCollection<string> Designs { get; } = new ObservableCollection<string>();

        SortedSet<string> designs_sorted = new SortedSet<string>();


        /// <summary>
        /// Created lazily on the first invalid design name and reused afterwards, together with the
        /// closing timer below.
        /// </summary>
        ToolTip _design_name_tt = null;
        System.Threading.Timer _tt_closing_timer = null;
        /// <summary>
        /// Combo text captured when the combo gets focus, or null if it was blank; restored when
        /// the edited name is rejected.
        /// </summary>
        string _current_design_name = null;

        public StructuralDlgLine()
        {
            OverrideCulture.InitializeComponent(this, () => InitializeComponent());
        }

        public void setData(StructuralLineViewModel data)
        {

            // A dependency property set to the value it already holds raises no change, so the
            // same instance is cleared first and the final assignment re-runs its bindings.
            if (DataContext?.Equals(data) == true)
                DataContext = null;
            if (data != null)
            {
                ReleaseAtStartCtrl.setData(data.releaseAtStart);
                ReleaseAtEndCtrl.setData(data.releaseAtEnd);
                ReleaseAtConnectionsCtrl.setData(data.releaseAtConnections);
              
                // With several elements the selection follows the shared design name; with exactly
                // one it follows that element's IntegerValue; with none, or null data, it is
                // reset.
                if (data.Elements.Count > 1)
                {
                    AnalysisDesignManager.Instance.SelectDesignItem(data.Design);
                }
                else if (data.Elements.Count == 1)
                {
                    AnalysisDesignManager.Instance.SelectDesignFollower(data.Elements[0].IntegerValue);
                }
                else
                {
                    AnalysisDesignManager.Instance.ResetSelected();
                }
            }
            else
            {
                AnalysisDesignManager.Instance.ResetSelected();
            }

            DataContext = data;
        }

        public void getData(StructuralLineViewModel data)
        {
            // Each release control writes into the view model's fields by ref, so the caller's
            // object is updated in place.
            ReleaseAtStartCtrl.getData(ref data.releaseAtStart);
            ReleaseAtEndCtrl.getData(ref data.releaseAtEnd);
            ReleaseAtConnectionsCtrl.getData(ref data.releaseAtConnections);
        }

        public void raiseLostFocusEvents()
        {
            // Raising LostFocus by hand runs any LostFocus handlers on these five text boxes
            // without focus actually moving.
            TextBox_Id.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
            TextBox_GroupId.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
            TextBox_Name.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
            TextBox_EffectiveWidth.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
            TextBox_MeshDensity.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
        }

        ///////////////////////////
        // control events
        ///////////////////////////

        private void OnUserControl_Initialized(object sender, EventArgs e)
        {
            Combo_Design.ItemsSource = Designs;
        }

        private void Combo_Design_DropDownOpened(object sender, EventArgs e)
        {
            if (!(sender is ComboBox))
                return;

            // Empty when there is no line view model or its Design is null; an empty name matches
            // no list entry.
            string curDesign = (DataContext as StructuralLineViewModel)?.Design ?? string.Empty;

            designs_sorted.Clear();
            Designs.Clear();
            bool found = false;

            var designs = AnalysisDesignManager.Instance.GetTypedDesignItems<ColumnDesignItem>();
            if (designs != null && designs.Count > 0)
            {
                // Only items of the Column category are kept; the SortedSet removes duplicate
                // names and orders them with the default string comparer.
                SortedSet<string> sortedDesigns = new SortedSet<string>();
                foreach (var curDesign_tmp in designs)
                {
                    if (curDesign_tmp.Category == DesignCategory.Column)
                        sortedDesigns.Add(curDesign_tmp.Name);
                }
                foreach (var design in sortedDesigns)
                {
                    Designs.Add(design);
                    // The match ignores case, so a stored "col1" counts as found when "Col1" is
                    // listed.
                    if (string.Compare(curDesign, design, true) == 0)
                        found = true;
                }
            }

            if (found)
                (sender as ComboBox).SelectedItem = curDesign;
        }

        private void Combo_Design_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender is ComboBox))
                return;

            // Once the text has reached MaxDesignNameLength, every further typed character is
            // swallowed.
            if ((sender as ComboBox).Text?.Length >= CommonConstants.MaxDesignNameLength)
            {
                e.Handled = true;
                return;
            }

            if (!String.IsNullOrEmpty(e.Text))
                e.Handled = e.Text.IndexOfAny(CommonConstants.InvalidDesignNameChars) >= 0;
        }

        private void TimerClosesTT(object obj)
        {
            // The timer callback runs on a thread-pool thread, so the tooltip is only touched
            // through the dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                if (_design_name_tt != null && _design_name_tt.IsOpen)
                    _design_name_tt.IsOpen = false;
            });
        }

        private void Combo_Design_GotFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cs = sender as ComboBox;
            if (cs != null)
                _current_design_name = String.IsNullOrWhiteSpace(cs.Text) ? null : String.Copy(cs.Text);
        }

        private void Combo_Design_LostFocus(object sender, RoutedEventArgs e)
        {
            ComboBox cs = sender as ComboBox;
            if (cs != null && !String.IsNullOrEmpty(cs.Text))
            {
                // A name is rejected if it holds an invalid character or ends with a dot, so
                // "Beam." fails while "Beam.1" passes.
                bool valid = cs.Text.IndexOfAny(CommonConstants.InvalidDesignNameChars) < 0;
                if (valid)
                    valid = !cs.Text.EndsWith(".");
                if (!valid)
                {
                    if (_design_name_tt == null)
                    {
                        _design_name_tt = new ToolTip();
                        _design_name_tt.PlacementTarget = sender as ComboBox;
                        _design_name_tt.Placement = PlacementMode.Bottom;
                        _design_name_tt.Content = LocalResources.Instance.GetString("CD_DLG_TT_DESIGNNAME");
                        _design_name_tt.StaysOpen = true;
                    }
                    // The timer is created disabled (due time -1) and then armed as a one-shot of
                    // 3.5 seconds; a new rejection restarts the countdown.
                    if (_tt_closing_timer == null)
                    {
                        _tt_closing_timer = new System.Threading.Timer(TimerClosesTT, null, -1, -1);
                    }

                    // show ToolTip and reset design name
                    _design_name_tt.IsOpen = true;
                    // start timer
                    _tt_closing_timer.Change(3500, -1);

                    // The rejected text is replaced by the name from focus gain, or by an empty
                    // string when that was blank.
                    cs.Text = _current_design_name != null ? _current_design_name : String.Empty;
                }
            }
        }

        private void ComboTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var blub = sender as TextBox;
            if (blub != null)
            {
                // Truncating here also covers text longer than the limit that did not arrive
                // through PreviewTextInput. The truncating assignment raises TextChanged again,
                // but the shorter text then passes unchanged.
                if (blub.Text.Length > CommonConstants.MaxDesignNameLength)
                    blub.Text = blub.Text.Substring(0, CommonConstants.MaxDesignNameLength);
            }
        }

        private void Combo_Design_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb != null)
            {
                // The combo's inner TextBox only exists once its template is applied, hence
                // hooking in Loaded and unhooking in Unloaded.
                TextBox tb = VisualHelper.GetVisualChild<TextBox>(cb);
                if (tb != null)
                    tb.TextChanged += ComboTextBox_TextChanged;
            }
        }

        private void Combo_Design_Unloaded(object sender, RoutedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb != null)
            {
                TextBox tb = VisualHelper.GetVisualChild<TextBox>(cb);
                if (tb != null)
                    tb.TextChanged -= ComboTextBox_TextChanged;
            }
        }

        private void OnAnyTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Any edit in a bound text box marks the view model as changed.
            StructuralElementViewModelBase vm = DataContext as StructuralElementViewModelBase;
            if (vm != null)
                vm.AnyPropertyChanged = true;
        }

        private void OnPreviewIntegerTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each input chunk must parse as Int32 on its own, so "7" passes while "a" or a lone
            // "-" is blocked.
            int result;
            // allow empty input, ignore input with wrong texts
            if (!String.IsNullOrEmpty(e.Text) && !Int32.TryParse(e.Text, out result))
                e.Handled = true;
        }

        private void OnTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // select all text when focus was set
                if (tb.Text == StructuralElementViewModelBase.IdStringAuto || tb.Text == VariousValue.StringVaries)
                    tb.SelectAll();
            }
        }

        private void OnTextBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // bypass click to set cursor position, focus textbox to select all text (see handler above)
                if (tb.Text == StructuralElementViewModelBase.IdStringAuto || tb.Text == VariousValue.StringVaries)
                {
                    // Handling the click keeps the caret from being placed, and focusing then
                    // triggers the keyboard-focus handler above, which selects all.
                    e.Handled = true;
                    tb.Focus();
                }
            }

        }

        private void FirstColumnFirstLabel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Guards against the event arriving before the named elements are assigned during
            // initialization.
            if (ReleaseAtStartCtrl == null || FirstColumnFirstLabel == null)
                return;

            // The label's rendered width becomes column 0 of the first Grid inside each release
            // control, so their labels line up with this column.
            GridLength gl = new GridLength(FirstColumnFirstLabel.ActualWidth);
            Grid g1 = VisualHelper.GetVisualChild<Grid>(ReleaseAtStartCtrl);
            if (g1 != null)
                g1.ColumnDefinitions[0].Width = gl;
            Grid g2 = VisualHelper.GetVisualChild<Grid>(ReleaseAtEndCtrl);
            if (g2 != null)
                g2.ColumnDefinitions[0].Width = gl;
            Grid g3 = VisualHelper.GetVisualChild<Grid>(ReleaseAtConnectionsCtrl);
            if (g3 != null)
                g3.ColumnDefinitions[0].Width = gl;
        }
    }
}
