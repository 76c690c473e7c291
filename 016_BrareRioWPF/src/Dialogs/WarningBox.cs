using System.Windows.Controls;
using Res = BrareRio.WPF.Properties.Resources;

namespace BrareRio.WPF
{
    /// <summary>
    /// A warning: with an OK button, or, when the caller may still back out, with Continue (true)
    /// and Abort (false). Continue is the default button unless SetCancelBtnAsDefault is called.
    /// </summary>
    public class WarningBox : MessageBoxBase
    {
        private readonly Button _continue;
        private readonly Button _abort;

        public WarningBox(string title, string message) : this(title, message, false)
        {
        }

        public WarningBox(string title, string message, bool continueOrAbort) : base(title, message)
        {
            if (continueOrAbort)
            {
                _continue = AddButton(Text(Res.DLG_BTN_CONTINUE, "Continue"), true);
                _abort = AddButton(Text(Res.DLG_BTN_ABORT, "Abort"), false);
                _abort.IsCancel = true;
            }
            else
            {
                _continue = AddButton(OkText, true);
                _continue.IsCancel = true;
            }
            _continue.IsDefault = true;
        }

        public string ContinueButtonText
        {
            get => _continue.Content as string;
            set => _continue.Content = value;
        }

        public string AbortButtonText
        {
            get => _abort?.Content as string;
            set { if (_abort != null) _abort.Content = value; }
        }

        /// <summary>Enter then declines: the Abort button becomes the default one.</summary>
        public void SetCancelBtnAsDefault()
        {
            if (_abort == null)
                return;
            _continue.IsDefault = false;
            _abort.IsDefault = true;
        }
    }
}
