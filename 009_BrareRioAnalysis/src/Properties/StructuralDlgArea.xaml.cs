/*
 * Code-behind for a WPF panel that shows an area element's properties, bound to a
 * StructuralAreaViewModel through its DataContext. setData swaps in the view model, the text
 * handlers flag the model as changed and filter integer input, and the placeholder texts are
 * selected as a whole when a box is entered. The edge button runs inside executeInRevitContext.
 * There it opens the edge dialog modally, with the edge visualization active around it, and copies
 * the edited edges back into the view model. On confirmation it also writes them into the first
 * element's stored properties inside a Revit transaction.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace BrareRio.Analysis.Properties
{
    /// <summary>
    /// Structural dialog interaction logic for area
    /// </summary>
    public partial class StructuralDlgArea : UserControl
    {
        public StructuralDlgArea()
        {
            WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
        }

        public void setData(StructuralAreaViewModel view_model)
        {
            // WPF raises no DataContext change when the same value is assigned again, so the
            // bindings would keep their old values; clearing to null first forces a full rebind.
            if (this.DataContext?.Equals(view_model) ?? false)
            {
                // protect from non-updated data if re-using same object
                this.DataContext = null;
            }

            this.DataContext = view_model;
        }

        /// <summary>
        /// Raising LostFocus on these four boxes makes anything tied to that event run as if the
        /// user had left each box, before the caller reads the view model.
        /// </summary>
        public void raiseLostFocusEvents()
        {
            TextBox_Id.RaiseEvent(new System.Windows.RoutedEventArgs(UserControl.LostFocusEvent));
            TextBox_GroupId.RaiseEvent(new System.Windows.RoutedEventArgs(UserControl.LostFocusEvent));
            TextBox_Name.RaiseEvent(new System.Windows.RoutedEventArgs(UserControl.LostFocusEvent));
            TextBox_MeshDensity.RaiseEvent(new System.Windows.RoutedEventArgs(UserControl.LostFocusEvent));
        }

        private void button_EditEdges_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            StructuralAreaViewModel area_view_model = this.DataContext as StructuralAreaViewModel;
            if (area_view_model == null) { return; }
            if (area_view_model.edges == null) { return; }
            // The dialog and the document update run in the callback given to
            // executeInRevitContext, which supplies the UIApplication and passes area_view_model
            // back as data.
            BrareRio.Application.Instance.executeInRevitContext((app, data) =>
            {
                StructuralAreaViewModel view_model = data as StructuralAreaViewModel;
                if (view_model == null) { return; }

                StructuralDlgAreaEdges dialog = new StructuralDlgAreaEdges(app);
                // The visualization is set up before the modal dialog and cleared as soon as
                // ShowDialog returns, whatever the result.
                dialog.initializeVisualization();
                dialog.setData(view_model.edges);
                BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(dialog);
                WPF.WindowPlacingManager.Instance.Manage(dialog);
                dialog.ShowDialog();
                dialog.clearVisualization();
                if (dialog.DialogResult == true)
                {
                    // getData refills view_model.edges before the element check, so the view model
                    // keeps the edits even when it has no elements to write to.
                    dialog.getData(ref view_model.edges);
                    // Only the first element is updated, even if the view model holds several.
                    if (view_model.Elements.Count < 1) { return; }
                    PropertyManager property_manager = new PropertyManager(app.ActiveUIDocument.Document);

                    Autodesk.Revit.DB.Element element = BrareRio.DBUtils.DocumentHelper.getElement(app.ActiveUIDocument.Document, view_model.Elements[0]);
                    using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(app.ActiveUIDocument.Document, "Edge properties modified"))
                    {
                        transaction.Start();
                        // If the stored properties are not ESAreaProperties, the return leaves the
                        // using block without Commit, so nothing is saved.
                        ESAreaProperties prop = property_manager.getProperties(element) as ESAreaProperties;
                        if (prop == null)
                        {
                            return;
                        }
                        // prop.edges is passed by reference to take the view model's edges, then
                        // the whole property object is stored on the element before the commit.
                        view_model.updateEdges(ref prop.edges);
                        property_manager.StoreProperties(element, prop);
                        transaction.Commit();
                    }
                }
            }, area_view_model);
        }

        /// <summary>
        /// TextChanged also fires when a binding sets the text, not only when the user types.
        /// </summary>
        private void OnAnyTextChanged(object sender, TextChangedEventArgs e)
        {
            StructuralElementViewModelBase view_model = this.DataContext as StructuralElementViewModelBase;
            if (view_model != null)
            {
                view_model.AnyPropertyChanged = true;
            }
        }

        /// <summary>
        /// e.Text holds only the newly typed characters, so each chunk must parse alone: "7"
        /// passes, while "a", "." or "-" fail TryParse and are blocked by marking them handled.
        /// </summary>
        private void OnPreviewIntegerTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Text))
            {
                int integer;
                if (!int.TryParse(e.Text, out integer))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Selecting the "Auto" or varies placeholder means the first keystroke replaces it instead
        /// of appending to it.
        /// </summary>
        private void OnTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox text_box = sender as TextBox;
            if (text_box != null)
            {
                if (text_box.Text == "Auto" || text_box.Text == VariousValue.StringVaries)
                {
                    text_box.SelectAll();
                }
            }
        }

        /// <summary>
        /// Handling the click stops the TextBox from placing the caret and dropping the selection;
        /// Focus then runs the select-all handler above.
        /// </summary>
        private void OnTextBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox text_box = sender as TextBox;
            if (text_box != null)
            {
                if (text_box.Text == "Auto" || text_box.Text == VariousValue.StringVaries)
                {
                    e.Handled = true;
                    text_box.Focus();
                }
            }
        }
    }
}
