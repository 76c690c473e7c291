// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentSavedAsEventArgs : RevitAPIEventArgs
    {
        public DocumentSavedAsEventArgs(Document document, string pathName)
        {
            Document = document;
            PathName = pathName;
        }

        public Document Document { get; }

        public string PathName { get; }
    }
}
