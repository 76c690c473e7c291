using Autodesk.Revit.UI;
using BrareRio.DB;

namespace BrareRio.Revit
{
    /// <summary>
    /// Messages of the add-in commands, shown as task dialogs.
    /// </summary>
    public static class Common
    {
        public static void showWarningMsg(string instruction, string title, string content, string expanded = "")
        {
            // Same dialog as an error, but with the warning icon. expanded stays empty unless
            // given.
            show(instruction, title, content, expanded, TaskDialogIcon.TaskDialogIconWarning);
        }

        public static void showErrorMsg(string instruction, string title, string content = "", string expanded = "")
        {
            show(instruction, title, content, expanded, TaskDialogIcon.TaskDialogIconError);
        }

        /// <summary>
        /// Text for the result code of a CDB access.
        /// </summary>
        public static string getCdbErrorMessage(CdbError err)
        {
            switch (err)
            {
                case CdbError.NONE:
                    return "No error.";
                case CdbError.NOTFOUND:
                    return "The database or the record was not found.";
                // Every code other than NONE and NOTFOUND gets the generic access message.
                default:
                    return "The database could not be accessed.";
            }
        }

        private static void show(string instruction, string title, string content, string expanded, TaskDialogIcon icon)
        {
            var dlg = new TaskDialog(title);
            dlg.MainInstruction = instruction;
            dlg.MainContent = content;
            dlg.ExpandedContent = expanded;
            dlg.MainIcon = icon;
            // Show is modal, so the calling command waits until the user closes the dialog.
            dlg.Show();
        }
    }
}
