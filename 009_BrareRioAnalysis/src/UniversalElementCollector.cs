/*
 * Collects ids of elements in a given category that are visible in a 3D view. The search can
 * optionally be limited to those near a chosen element. SetGeoFilter stores a padded bounding-box
 * filter for that element, and GetAdjacentElements combines it with the category; called alone, it
 * returns all elements of the category in the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BrareRio.Analysis
{
    public class UniversalElementCollector
    {
        private UIDocument _uidoc;
        private Document _doc;
        private View3D _view3D;
        private ElementFilter _geoFilter;

        public UniversalElementCollector(UIDocument uidoc, View3D view3D)
        {
            if (uidoc == null)
            {
                throw new ArgumentNullException("UIDocument mandatory!");
            }

            this._uidoc = uidoc;
            this._doc = uidoc.Document;

            // Without an explicit view, the active view is used, and it must be 3D.
            this._view3D = view3D ?? uidoc.ActiveGraphicalView as View3D;

            if (this._view3D == null)
            {
                throw new ArgumentNullException("View3D mandatory!");
            }
        }

        /// <summary>
        /// Use method before collector.
        /// </summary>
        /// <param name="elemId"></param>
        /// <returns></returns>
        public UniversalElementCollector SetGeoFilter(ElementId elemId)
        {
            // A missing element or bounding box leaves the filter from any earlier call in place,
            // so the next query still uses the old region.
            Element element = this._doc.GetElement(elemId);
            if(element == null)
            {
                Debug.rvt_assert(false, "Improper element identifier!");
                return this;
            }
            // An analytical model is mapped back to its physical element, so the region covers
            // both the physical and the analytical bounding boxes.
            Element modelElem = element is AnalyticalModel ? this._doc.GetElement((element as AnalyticalModel).GetElementId()) : element;
            var modelId = modelElem.GetAnalyticalModelId();

            BoundingBoxXYZ boundingBox = modelElem.get_BoundingBox(null);
            if (boundingBox != null)
            {
                Outline outlineOfSlab = new Outline(boundingBox.Min, boundingBox.Max);

                Element analytical = this._doc.GetElement(modelId);
                BoundingBoxXYZ boundingBoxSlabEdge = analytical?.get_BoundingBox(null);
                if (boundingBoxSlabEdge != null)
                {
                    outlineOfSlab.AddPoint(boundingBoxSlabEdge.Min);
                    outlineOfSlab.AddPoint(boundingBoxSlabEdge.Max);
                }
                // The padding here is 0.1 per axis.
                double eps = 0.1;
                XYZ eps3D = new XYZ(eps, eps, eps);
                outlineOfSlab.MaximumPoint = outlineOfSlab.MaximumPoint.Add(eps3D);
                outlineOfSlab.MinimumPoint = outlineOfSlab.MinimumPoint.Subtract(eps3D);

                BoundingBoxIntersectsFilter bbIntersections = new BoundingBoxIntersectsFilter(outlineOfSlab);
                SelectableInViewFilter selectionFilter = new SelectableInViewFilter(this._doc, this._view3D.Id);
                this._geoFilter = new LogicalAndFilter(bbIntersections, selectionFilter);
            }

            return this;
        }

        public List<ElementId> GetAdjacentElements(BuiltInCategory category)
        {
            List<ElementId> score = new List<ElementId>();

            ElementFilter filter = null;
            // With no geo filter set, the collector returns every element of the category in the
            // view.
            if (this._geoFilter != null)
            {
                filter = new LogicalAndFilter(new ElementCategoryFilter(category), this._geoFilter);
            }
            else
            {
                filter = new ElementCategoryFilter(category);
            }

            FilteredElementCollector collector = new FilteredElementCollector(this._doc, _view3D.Id);
            score = collector.WherePasses(filter).ToElementIds().ToList();

            return score;
        }
    }
}
