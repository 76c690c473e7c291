namespace BrareRio.WPF
{
    /// <summary>An information: the text and an OK button.</summary>
    public class InfoBox : MessageBoxBase
    {
        public InfoBox(string title, string message) : base(title, message)
        {
            var ok = AddButton(OkText, true);
            ok.IsDefault = true;
            ok.IsCancel = true;
        }

        /// <summary>Shows the information modally over the owner window.</summary>
        public static bool? ShowDialog(string title, string message, System.Windows.Window owner)
        {
            return new InfoBox(title, message) { Owner = owner }.ShowDialog();
        }
    }
}
