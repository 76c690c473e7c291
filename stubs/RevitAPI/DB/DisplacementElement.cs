// Stand-in for the Revit API (Autodesk.Revit.DB.DisplacementElement): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Shows a set of elements moved by a displacement in one view; a child's displacement adds to
    /// its parent's. Put into the model with Document.AddElement.
    /// </summary>
    public class DisplacementElement : Element
    {
        private readonly List<ElementId> _displacedIds;

        /// <summary>The stand-in's way to make one: the view it belongs to, the displaced elements, the displacement and an optional parent.</summary>
        public DisplacementElement(View ownerView, ICollection<ElementId> displacedElementIds, XYZ displacement, DisplacementElement parent = null)
        {
            OwnerViewId = ownerView?.Id ?? ElementId.InvalidElementId;
            _displacedIds = new List<ElementId>(displacedElementIds ?? new List<ElementId>());
            Displacement = displacement ?? XYZ.Zero;
            ParentId = parent?.Id ?? ElementId.InvalidElementId;
        }

        public ElementId OwnerViewId { get; }

        public ElementId ParentId { get; }

        public XYZ Displacement { get; set; }

        public ICollection<ElementId> GetDisplacedElementIds() => new List<ElementId>(_displacedIds);

        /// <summary>The displacement of this element plus those of its parents.</summary>
        public XYZ GetAbsoluteDisplacement()
        {
            var parent = Document?.GetElement(ParentId) as DisplacementElement;
            return parent == null ? Displacement : Displacement + parent.GetAbsoluteDisplacement();
        }

        private static IEnumerable<DisplacementElement> inView(View view)
        {
            if (view?.Document == null)
                return Enumerable.Empty<DisplacementElement>();
            return view.Document.Elements.OfType<DisplacementElement>().Where(d => d.OwnerViewId.IntegerValue == view.Id.IntegerValue);
        }

        public static ICollection<ElementId> GetDisplacementElementIds(View view)
        {
            return inView(view).Select(d => d.Id).ToList();
        }

        public static ICollection<ElementId> GetDisplacedElementIds(View view)
        {
            return inView(view).SelectMany(d => d._displacedIds).GroupBy(id => id.IntegerValue).Select(g => g.First()).ToList();
        }

        public static bool IsElementDisplacedInView(View view, ElementId elementId)
        {
            return elementId != null && inView(view).Any(d => d._displacedIds.Any(id => id.IntegerValue == elementId.IntegerValue));
        }

        /// <summary>The displacement element that moves the element in the view, or InvalidElementId.</summary>
        public static ElementId GetDisplacementElementId(View view, ElementId elementId)
        {
            DisplacementElement found = elementId == null ? null : inView(view).FirstOrDefault(d => d._displacedIds.Any(id => id.IntegerValue == elementId.IntegerValue));
            return found?.Id ?? ElementId.InvalidElementId;
        }
    }
}
