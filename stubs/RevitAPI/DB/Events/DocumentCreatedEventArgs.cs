// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentCreatedEventArgs): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentCreatedEventArgs : RevitAPIEventArgs
    {
        public DocumentCreatedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}
