// Stand-in for the Revit API (Autodesk.Revit.DB.FilledRegion): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A 2D region of a view, bounded by curve loops and filled by its type's pattern.</summary>
    public class FilledRegion : Element
    {
        public ElementId OwnerViewId { get; private set; }
        public IList<CurveLoop> Boundaries { get; private set; }

        public static FilledRegion Create(Document document, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries)
        {
            document.CheckModifiable();
            var region = new FilledRegion { TypeId = typeId, OwnerViewId = viewId, Boundaries = boundaries.ToList() };
            document.AddElement(region);
            return region;
        }
    }
}
