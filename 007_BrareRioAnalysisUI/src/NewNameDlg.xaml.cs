using System.Windows;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Asks for a name, proposing the current one. Written from its callers (EchoSetCollectionEditCtrl,
    /// StructuralDlgResultView): a name among KnownNames is refused.
    /// </summary>
    public partial class NewNameDlg : Window
    {
        public NewNameDlg(string currentName, string prompt)
        {
            WPF.OverrideCulture.InitializeComponent(this, this.InitializeComponent);
            Title = prompt;
            PromptLabel.Text = prompt;
            NameText.Text = currentName;
        }

        /// <summary>Names the new name must not take.</summary>
        public string[] KnownNames
        {
            get => NameText.ConflictTexts;
            set => NameText.ConflictTexts = value;
        }

        public int MaxNameLength
        {
            get => NameText.MaxTextLength;
            set => NameText.MaxTextLength = value;
        }

        public string NewName => NameText.Text?.Trim();

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (NameText.IsConflict)
                return;
            DialogResult = true;
            Close();
        }
    }
}
