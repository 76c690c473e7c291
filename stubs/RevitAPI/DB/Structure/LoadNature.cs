// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadNature): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A load nature element of the model.</summary>
    public class LoadNature : Element
    {
        public static LoadNature Create(Document document, string name)
        {
            var nature = new LoadNature { Name = name };
            document.AddElement(nature);
            return nature;
        }
    }
}
