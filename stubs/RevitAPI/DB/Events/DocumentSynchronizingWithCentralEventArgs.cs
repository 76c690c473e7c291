// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentSynchronizingWithCentralEventArgs): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentSynchronizingWithCentralEventArgs : RevitAPIEventArgs
    {
        public DocumentSynchronizingWithCentralEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}
