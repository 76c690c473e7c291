using System.Windows;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Asks for a new value in place of the current one (e.g. a new name). Written from its caller,
    /// LoadCombinationAdminDlg: a value among ConflictTexts is refused.
    /// </summary>
    public partial class ChangeValueDlg : Window
    {
        public ChangeValueDlg(string title, string currentValue, string newValue, string currentLabel, string newLabel)
        {
            WPF.OverrideCulture.InitializeComponent(this, this.InitializeComponent);
            Title = title;
            CurrentValueText.Text = currentValue;
            NewValueText.Text = newValue;
            CurrentLabel.Text = currentLabel;
            NewLabel.Text = newLabel;
        }

        /// <summary>Values the new value must not take.</summary>
        public string[] ConflictTexts
        {
            get => NewValueText.ConflictTexts;
            set => NewValueText.ConflictTexts = value;
        }

        public string NewValue => NewValueText.Text;

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (NewValueText.IsConflict)
                return;
            DialogResult = true;
            Close();
        }
    }
}
