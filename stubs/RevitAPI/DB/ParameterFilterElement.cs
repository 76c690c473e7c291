// Stand-in for the Revit API (Autodesk.Revit.DB.ParameterFilterElement): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A view filter: the categories it applies to and the rules elements must pass.</summary>
    public class ParameterFilterElement : FilterElement
    {
        private readonly List<ElementId> _categories;
        private ElementFilter _filter;

        /// <summary>The stand-in's way to make one; a null filter lets every element of the categories pass.</summary>
        public ParameterFilterElement(ICollection<ElementId> categories, ElementFilter elementFilter = null)
        {
            _categories = new List<ElementId>(categories);
            _filter = elementFilter;
        }

        public ICollection<ElementId> GetCategories() => new List<ElementId>(_categories);

        /// <summary>A new filter of the categories, named, added to the document.</summary>
        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories)
        {
            var filter = new ParameterFilterElement(categories) { Name = name };
            document.AddElement(filter);
            return filter;
        }

        public ElementFilter GetElementFilter() => _filter;

        public bool SetElementFilter(ElementFilter elementFilter)
        {
            _filter = elementFilter;
            return true;
        }
    }
}
