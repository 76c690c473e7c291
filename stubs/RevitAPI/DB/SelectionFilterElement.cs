// Stand-in for the Revit API (Autodesk.Revit.DB.SelectionFilterElement): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A named filter made of a fixed set of elements, kept in the document.</summary>
    public class SelectionFilterElement : FilterElement
    {
        private readonly List<ElementId> m_ids = new List<ElementId>();

        /// <summary>Makes a new, empty filter with the name in the document.</summary>
        public static SelectionFilterElement Create(Document document, string name)
        {
            var filter = new SelectionFilterElement { Name = name };
            document.AddElement(filter);
            return filter;
        }

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(m_ids);

        /// <summary>Replaces the elements of the filter.</summary>
        public void SetElementIds(ICollection<ElementId> ids)
        {
            m_ids.Clear();
            m_ids.AddRange(ids);
        }
    }
}
