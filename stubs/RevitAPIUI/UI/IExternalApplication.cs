// Stand-in for the Revit API (Autodesk.Revit.UI.IExternalApplication): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }
}
