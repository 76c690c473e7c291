using Res = BrareRio.WPF.Properties.Resources;

namespace BrareRio.WPF
{
    /// <summary>A question with Yes (true) and No (false); No can be made the default answer.</summary>
    public class QuestionBox : MessageBoxBase
    {
        public QuestionBox(string title, string message) : this(title, message, false)
        {
        }

        public QuestionBox(string title, string message, bool noAsDefault) : base(title, message)
        {
            var yes = AddButton(Text(Res.DLG_BTN_YES, "Yes"), true);
            var no = AddButton(Text(Res.DLG_BTN_NO, "No"), false);
            no.IsCancel = true;
            if (noAsDefault)
                no.IsDefault = true;
            else
                yes.IsDefault = true;
        }
    }
}
