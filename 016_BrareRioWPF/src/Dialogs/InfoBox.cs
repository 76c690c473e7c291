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
    }
}
