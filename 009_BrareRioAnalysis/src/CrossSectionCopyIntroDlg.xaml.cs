/*
 * Dialog bound to a CrossSectionCopyIntroDlgData. On load it focuses and selects the designation
 * text. OK closes with a true result only when data is present and the designation is non-empty.
 * Cancel always closes with false.
 */
using System.Windows;

namespace BrareRio.Analysis
{
    public partial class CrossSectionCopyIntroDlg : Window
    {
        public char[] ForbiddenChars { get; set; } = new char[] { '^' };

        public CrossSectionCopyIntroDlg(CrossSectionCopyIntroDlgData data)
        {
            DataContext = data;
            // DataContext is assigned before the components are initialised, so the markup's
            // bindings find the data object when they are created.
            WPF.OverrideCulture.InitializeComponent(this, InitializeComponent);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var data = DataContext as CrossSectionCopyIntroDlgData;

            if (data != null)
            {
                DesignationTB.SetFocus();
                // The caret is put after the last character, 0 when the designation is null,
                // before everything is selected.
                DesignationTB.CaretIndex = data.CrossSectionDesignation?.Length ?? 0;
                DesignationTB.SelectAll();
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            var data = DataContext as CrossSectionCopyIntroDlgData;

            // The data setter rejects null and the field starts empty, so Length needs no null
            // check; an empty designation gives false.
            if (data != null)
                DialogResult = data.CrossSectionDesignation.Length > 0;
            else
                DialogResult = false;

            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
