// Stand-in for the Revit API (Autodesk.Revit.UI.TaskDialog): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// A message to the user, written to the console. No one answers at a console host: Show returns
    /// the default button, else the first of Ok, Close, Yes, Cancel that the dialog offers.
    /// </summary>
    public class TaskDialog
    {
        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Id { get; set; }

        public string Title { get; set; }

        public bool TitleAutoPrefix { get; set; } = true;

        public bool AllowCancellation { get; set; }

        public string MainInstruction { get; set; }

        public string MainContent { get; set; }

        public string ExpandedContent { get; set; }

        public string VerificationText { get; set; }

        public TaskDialogIcon MainIcon { get; set; }

        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Close;

        public TaskDialogResult DefaultButton { get; set; } = TaskDialogResult.None;

        public TaskDialogResult Show()
        {
            Console.WriteLine("[TaskDialog] " + Title + ": " + MainInstruction);
            if (!string.IsNullOrEmpty(MainContent))
                Console.WriteLine(MainContent);
            if (!string.IsNullOrEmpty(ExpandedContent))
                Console.WriteLine(ExpandedContent);
            if (DefaultButton != TaskDialogResult.None)
                return DefaultButton;
            if (CommonButtons.HasFlag(TaskDialogCommonButtons.Ok))
                return TaskDialogResult.Ok;
            if (CommonButtons.HasFlag(TaskDialogCommonButtons.Close))
                return TaskDialogResult.Close;
            if (CommonButtons.HasFlag(TaskDialogCommonButtons.Yes))
                return TaskDialogResult.Yes;
            return TaskDialogResult.Cancel;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
        }

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
        }
    }
}
