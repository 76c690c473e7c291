// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentSavedEventArgs): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentSavedEventArgs : RevitAPIEventArgs
    {
        public DocumentSavedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}
