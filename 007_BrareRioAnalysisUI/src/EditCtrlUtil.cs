using System.Windows;
using System.Windows.Controls;
using BrareRio.WPF;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Edit control helpers for some standard controls.
    /// </summary>
    public static class EditCtrlUtil
    {
        /// <summary>
        /// Reduce margin and paddion of a combo box's value/display TextBlock.
        /// </summary>
        public static void AdjustComboBoxContentMargin(ComboBox cb)
        {
            if (cb != null)
            {
                // This relies on the control template having an element named "templateRoot" that
                // is a Grid; any other template leaves the combo box unchanged.
                var ccp = cb.Template.FindName("templateRoot", cb) as Grid;
                if (ccp != null)
                {
                    var ct = VisualHelper.GetVisualChild<TextBlock>(ccp);
                    if (ct != null)
                    {
                        ct.Margin = new Thickness(0, 1, 0, 1);
                        ct.Padding = new Thickness(3, 0, 0, 0); // To save a bit of room.
                    }
                }
            }
        }


        /// <summary>
        /// Set the popup width of a combo box.
        /// </summary>
        public static void AdjustComboBoxPopupWidth(ComboBox cb, double width)
        {
            if (cb != null)
            {
                // The popup is looked up by its template part name, and the call does nothing when
                // the template lacks it.
                var pp = cb.Template.FindName("PART_Popup", cb) as System.Windows.Controls.Primitives.Popup;
                if (pp != null)
                {
                    pp.Width = width;
                }
            }
        }
    }
}
