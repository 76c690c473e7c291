// Stand-in for the Revit API (Autodesk.Revit.UI.TaskDialogIcon): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    public enum TaskDialogIcon
    {
        TaskDialogIconNone,
        TaskDialogIconWarning,
        TaskDialogIconError,
        TaskDialogIconInformation,
        TaskDialogIconShield,
    }
}
