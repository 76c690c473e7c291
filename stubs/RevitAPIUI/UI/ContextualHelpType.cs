// Stand-in for the Revit API (Autodesk.Revit.UI.ContextualHelpType): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    public enum ContextualHelpType
    {
        None,
        Url,
        ChmFile,
        Keyword,
        ContextId,
    }
}
