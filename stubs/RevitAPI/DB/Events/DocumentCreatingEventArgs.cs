// Stand-in for the Revit API (Autodesk.Revit.DB.Events.DocumentCreatingEventArgs): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Events
{
    public class DocumentCreatingEventArgs : RevitAPIEventArgs
    {
        public DocumentCreatingEventArgs(DocumentType documentType, string template)
        {
            DocumentType = documentType;
            Template = template;
            Cancellable = true;
        }

        public DocumentType DocumentType { get; }

        public string Template { get; }
    }
}
