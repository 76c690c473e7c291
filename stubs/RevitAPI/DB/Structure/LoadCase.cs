// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadCase): not Revit's code, written from the add-ins' calls.
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A load case element of the model: its number and nature.</summary>
    public class LoadCase : Element
    {
        public int Number { get; set; }

        public ElementId NatureId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The load case subcategory (category of the load case element's own kind).</summary>
        public ElementId SubcategoryId { get; set; } = ElementId.InvalidElementId;

        /// <summary>As the other Create, with the load case's subcategory given by its id.</summary>
        public static LoadCase Create(Document document, string name, ElementId natureId, ElementId subcategoryId)
        {
            LoadCase loadCase = Create(document, name, natureId, LoadCaseCategory.Dead);
            loadCase.SubcategoryId = subcategoryId;
            return loadCase;
        }

        /// <summary>The new load case gets the next free number of the document's load cases.</summary>
        public static LoadCase Create(Document document, string name, ElementId natureId, LoadCaseCategory category)
        {
            int number = document.Elements.OfType<LoadCase>().Select(lc => lc.Number).DefaultIfEmpty(0).Max() + 1;
            var loadCase = new LoadCase { Name = name, NatureId = natureId, Number = number };
            document.AddElement(loadCase);
            return loadCase;
        }
    }
}
