// Stand-in for Dynamo for Revit (RevitServices.Persistence.DocumentManager): not Dynamo's code, written from the nodes' use.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitServices.Persistence
{
    /// <summary>The document Dynamo runs its graph on: the host sets the UI document.</summary>
    public class DocumentManager
    {
        private static readonly DocumentManager s_instance = new DocumentManager();

        private DocumentManager()
        {
        }

        public static DocumentManager Instance
        {
            get { return s_instance; }
        }

        public UIDocument CurrentUIDocument { get; set; }

        public Document CurrentDBDocument
        {
            get { return CurrentUIDocument?.Document; }
        }
    }
}
