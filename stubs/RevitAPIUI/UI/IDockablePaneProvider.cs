// Stand-in for the Revit API (Autodesk.Revit.UI.IDockablePaneProvider): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    /// <summary>Supplies the content of a dockable pane when it is registered.</summary>
    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }
}
