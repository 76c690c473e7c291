// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentSavingEventArgs): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentSavingEventArgs : RevitAPIEventArgs
    {
        public DocumentSavingEventArgs(Document document)
        {
            Document = document;
            Cancellable = true;
        }

        public Document Document { get; }
    }
}
