// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentSavingAsEventArgs): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentSavingAsEventArgs : RevitAPIEventArgs
    {
        public DocumentSavingAsEventArgs(Document document, string pathName)
        {
            Document = document;
            PathName = pathName;
            Cancellable = true;
        }

        public Document Document { get; }

        public string PathName { get; }
    }
}
