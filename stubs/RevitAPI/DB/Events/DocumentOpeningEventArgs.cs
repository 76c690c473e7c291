// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentOpeningEventArgs): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpeningEventArgs : RevitAPIEventArgs
    {
        public DocumentOpeningEventArgs(string pathName, DocumentType documentType)
        {
            PathName = pathName;
            DocumentType = documentType;
            Cancellable = true;
        }

        public string PathName { get; }

        public DocumentType DocumentType { get; }
    }
}
