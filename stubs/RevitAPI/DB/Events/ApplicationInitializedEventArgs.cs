// Stand-in for the Revit API (Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : RevitAPIEventArgs
    {
    }
}
