// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentSynchronizedWithCentralEventArgs): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentSynchronizedWithCentralEventArgs : RevitAPIEventArgs
    {
        public DocumentSynchronizedWithCentralEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}
