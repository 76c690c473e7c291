using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Reinforcement3D
{
    /// <summary>
    /// 3D views to read reinforcement geometry in.
    /// </summary>
    public static class ReinforcementView
    {
        /// <summary>
        /// The 3D view of that name; it is made (isometric, of the document's first 3D view type)
        /// when the document has none, which needs an open transaction. Null when the document has
        /// no 3D view type.
        /// </summary>
        public static View getAnalysisView(Document doc, string viewName)
        {
            View3D view = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().FirstOrDefault(v => v.Name == viewName);
            if (view != null)
                return view;

            ViewFamilyType viewType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .FirstOrDefault(t => t.ViewFamily == ViewFamily.ThreeDimensional);
            if (viewType == null)
                return null;

            view = View3D.CreateIsometric(doc, viewType.Id);
            view.Name = viewName;
            return view;
        }
    }
}
