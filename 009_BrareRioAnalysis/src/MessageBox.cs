/*
 * Provides the add-in's modal message boxes as static delegate fields. Each delegate looks up its
 * title and text by resource key through LocalResources and builds a WPF box. It then makes the
 * Revit main window the box's owner, lets WindowPlacingManager place it and shows it modally. The
 * notification, warning, error and abort delegates return true once the box closes, while
 * criticalwarning, question and negation return a value taken from the dialog result.
 */
#region Using directives

using System.Text;
using System.Windows;
using BrareRio.WPF;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

#endregion

namespace BrareRio.Analysis
{
    public static class MessageBox
    {
        /// <summary>
        /// Both arguments are resource keys, not display text: t selects the title and s selects
        /// the message.
        /// </summary>
        static public RvtUIMessage notification =
            delegate (string t, string s)
            {
                BrareRio.WPF.InfoBox infobox = new BrareRio.WPF.InfoBox(LocalResources.Instance.GetString(t), LocalResources.Instance.GetString(s));
                BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner( infobox);
                WindowPlacingManager.Instance.Manage(infobox);
                infobox.ShowDialog();
                return true;
            };

        static public RvtUIBulletin warning =
            delegate (string s)
            {
                // The title always comes from the STR_WARNING key, so callers pass only the
                // message key.
                BrareRio.WPF.WarningBox warningbox = new BrareRio.WPF.WarningBox(LocalResources.Instance.GetString("STR_WARNING"), LocalResources.Instance.GetString(s));
                BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(warningbox);
                WindowPlacingManager.Instance.Manage(warningbox);
                warningbox.ShowDialog();
                return true;
            };

        /// <summary>
        /// Builds a warning box with true as a third argument and Cancel as the default button, and
        /// returns what ShowDialog reports.
        /// </summary>
        static public RvtUIQuestion criticalwarning =
            delegate (string t, string s)
            {
                BrareRio.WPF.WarningBox warningbox = new BrareRio.WPF.WarningBox(LocalResources.Instance.GetString(t), LocalResources.Instance.GetString(s), true);
                warningbox.SetCancelBtnAsDefault();
                BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(warningbox);
                WindowPlacingManager.Instance.Manage(warningbox);
                return warningbox.ShowDialog().Value;
            };

        static public RvtUIBulletin error =
            delegate (string s)
            {
                // Same as warning, except that the title comes from the STR_ERROR key.
                WarningBox warningbox = new WarningBox(LocalResources.Instance.GetString("STR_ERROR"), LocalResources.Instance.GetString(s));
                BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(warningbox);
                WindowPlacingManager.Instance.Manage(warningbox);
                warningbox.ShowDialog();
                return true;
            };

        static public RvtUIBulletin abort =
            delegate (string s)
            {
                // Only the message key is passed, and AbortionBox is built without a title.
                AbortionBox warningbox = new AbortionBox(LocalResources.Instance.GetString(s));
                BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(warningbox);
                WindowPlacingManager.Instance.Manage(warningbox);
                warningbox.ShowDialog();
                return true;
            };

        static public RvtUIQuestion question =
            delegate (string t, string s)
            {
                WPF.QuestionBox questionbox = new WPF.QuestionBox(LocalResources.Instance.GetString(t), LocalResources.Instance.GetString(s));
                BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(questionbox);
                WindowPlacingManager.Instance.Manage(questionbox);
                return questionbox.ShowDialog().Value;
            };

        /// <summary>
        /// Uses the same box as question but with true as a third argument. The dialog result is
        /// inverted, so a true result from the box yields false.
        /// </summary>
        static public RvtUIQuestion negation =
            delegate (string t, string s)
            {
                WPF.QuestionBox questionbox = new WPF.QuestionBox(LocalResources.Instance.GetString(t), LocalResources.Instance.GetString(s), true);
                BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(questionbox);
                WindowPlacingManager.Instance.Manage(questionbox);
                return !questionbox.ShowDialog().Value;
            };

    }
}
