/*
 * Code-behind for a panel of common structural element fields, bound to a
 * StructuralElementViewModelBase. The nested Logic object holds view state that the view model
 * does not carry, the structural id visibility, and notifies its bindings when that changes.
 * setData swaps the data context and can collapse the id field. The text handlers flag the model
 * as changed and block non-integer input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrareRio.Analysis.Properties
{
    /// <summary>
    /// Structural dialog interaction logic for base
    /// </summary>
    public partial class StructuralDlgBase : UserControl
    {
        #region Logic
        /// <summary>
        /// The logic of the <see cref="StructuralDlgBase"/> that can be bound.
        /// </summary>
        public class Logic : System.ComponentModel.INotifyPropertyChanged
        {
            #region Properties
            /// <summary>
            /// Visibility of the structural id.
            /// </summary>
            public Visibility StructuralIdVisibility
            {
                get
                {
                    return _structuralIdVisibility;
                }
                set
                {
                    // An equal value returns early, so setting the same value raises no
                    // PropertyChanged.
                    if (value == _structuralIdVisibility) { return; }
                    _structuralIdVisibility = value;
                    NotifyPropertyChanged();
                }
            }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            #endregion

            /// <summary>
            /// CallerMemberName fills in the calling member's name, e.g. "StructuralIdVisibility"
            /// when called from that setter.
            /// </summary>
            private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
            /// <summary>
            /// Visibility of the structural id.
            /// </summary>
            private Visibility _structuralIdVisibility;
        }
        #endregion

        public StructuralDlgBase()
        {
            WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
        }

        #region Properties
        /// <summary>
        /// One Logic instance lives as long as the control; its visibility starts as Visible, the
        /// enum's default value.
        /// </summary>
        public Logic DlgLogic { get; } = new Logic();
        #endregion

        public void setData(StructuralElementViewModelBase view_model)
        {
            // Clearing to null forces a rebind when the same object is passed again, since WPF
            // ignores an assignment of an unchanged DataContext.
            if (this.DataContext?.Equals(view_model) ?? false)
            {
                // protect from non-updated data if re-using same object
                this.DataContext = null;
            }

            this.DataContext = view_model;
        }

        public void setData(StructuralElementViewModelBase view_model, bool suppressStructuralId)
        {
            setData(view_model);
            // The visibility is set after the data context: true gives Collapsed, which also frees
            // the layout space, and false gives Visible.
            DlgLogic.StructuralIdVisibility = suppressStructuralId ? Visibility.Collapsed : Visibility.Visible;
        }
        public void raiseLostFocusEvents()
        {
            // Only the group id box is covered here, so it commits as if the user had left it.
            TextBox_GroupId.RaiseEvent(new System.Windows.RoutedEventArgs(UserControl.LostFocusEvent));
        }

        private void OnAnyTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text change, typed or set by a binding, marks the view model as changed.
            StructuralElementViewModelBase view_model = this.DataContext as StructuralElementViewModelBase;
            if (view_model != null)
            {
                view_model.AnyPropertyChanged = true;
            }
        }

        private void OnPreviewIntegerTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed chunk must parse as an int on its own; letters, "." or "-" are dropped by
            // marking the event handled.
            if (!string.IsNullOrEmpty(e.Text))
            {
                int integer;
                if (!int.TryParse(e.Text, out integer))
                {
                    e.Handled = true;
                }
            }
        }
    }
}
