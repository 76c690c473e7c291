using Res = BrareRio.WPF.Properties.Resources;

namespace BrareRio.WPF
{
    /// <summary>Tells that an action was stopped: the text and an OK button; the default title is "Abortion".</summary>
    public class AbortionBox : MessageBoxBase
    {
        public AbortionBox(string message) : this(null, message)
        {
        }

        public AbortionBox(string title, string message)
            : base(string.IsNullOrEmpty(title) ? Text(Res.STR_ABORTION, "Abortion") : title, string.IsNullOrEmpty(message) ? Text(Res.STR_ABORTION_DEFAULT_MSG, string.Empty) : message)
        {
            var ok = AddButton(OkText, false);
            ok.IsDefault = true;
            ok.IsCancel = true;
        }
    }
}
