using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// The elements a results import writes to, split into linear elements (framing, columns)
    /// and surface elements (walls, floors).
    /// </summary>
    public class SelectionManager
    {
        public enum SelectionSetType
        {
            DirectAll
        }

        private readonly ExternalCommandData m_revit;
        private readonly SelectionSetType m_type;
        private bool m_filter;

        public SelectionManager(ExternalCommandData revit, SelectionSetType type)
        {
            m_revit = revit;
            m_type = type;
            m_filter = true;
            LinearItems = new List<Element>();
            SurfaceItems = new List<Element>();
        }

        public List<Element> LinearItems { get; private set; }

        public List<Element> SurfaceItems { get; private set; }

        public bool HasLinearItems { get { return LinearItems.Count > 0; } }

        public bool HasSurfaceItems { get { return SurfaceItems.Count > 0; } }

        /// <summary>
        /// Whether the selection is filtered; the split into linear and surface elements applies either way.
        /// </summary>
        public void filterSelection(bool filter)
        {
            m_filter = filter;
        }

        /// <summary>
        /// Takes the structural elements visible in the active view (or in the given view).
        /// </summary>
        public void selectAllInActiveView(View view, int mode)
        {
            Document doc = m_revit.Application.ActiveUIDocument.Document;
            View v = view ?? doc.ActiveView;
            var collector = v == null ? new FilteredElementCollector(doc) : new FilteredElementCollector(doc, v.Id);
            assign(collector.WhereElementIsNotElementType().ToElements());
        }

        /// <summary>
        /// Takes the elements currently selected in the document.
        /// </summary>
        public void renewSelection()
        {
            UIDocument uiDoc = m_revit.Application.ActiveUIDocument;
            assign(uiDoc.Selection.GetElementIds().Select(id => uiDoc.Document.GetElement(id)).Where(e => e != null).ToList());
        }

        private void assign(IList<Element> elements)
        {
            LinearItems = elements.Where(e => isCategory(e, BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_StructuralColumns)).ToList();
            SurfaceItems = elements.Where(e => isCategory(e, BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors)).ToList();
        }

        private static bool isCategory(Element e, params BuiltInCategory[] categories)
        {
            return e.Category != null && categories.Any(c => e.Category.Id.IntegerValue == (int)c);
        }
    }
}
