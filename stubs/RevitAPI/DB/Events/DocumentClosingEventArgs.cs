// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentClosingEventArgs): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentClosingEventArgs : RevitAPIEventArgs
    {
        public DocumentClosingEventArgs(Document document)
        {
            Document = document;
            Cancellable = true;
        }

        public Document Document { get; }
    }
}
