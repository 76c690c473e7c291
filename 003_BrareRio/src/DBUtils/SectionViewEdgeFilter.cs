using Autodesk.Revit.DB;
using BrareRio.Utils;
using System;
using System.Collections.Generic;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Filters edges in a given section to create a proper output image for engineers
    /// to create plan beam details from.
    ///   - Check if an edge is within the section view bounding box
    ///   - Only lines which overlap or intersect a plane defined by the view normal will be actually looked at
    ///   
    /// Required workaround as the GetVisibleElementsCollector with a generic slice
    /// filter of (true, false) doesn't actually send the correct evaluation up to the base GetVisibleIds implementation.
    /// </summary>
    public class SectionViewEdgeFilter : GeometryObjectFilterBase
    {
        private ViewSection m_view;
        // Required to ensure we stay within our limiting crop box
        private ViewCropFilter m_cropFilter;

        private Plane m_viewPlane; // Determine if plan is relevant
        private List<Curve> m_edgesInViewPlane = new List<Curve>();

        public SectionViewEdgeFilter(ViewSection view)
        {
            if (view == null)
            {
                throw new ArgumentNullException();
            }
            m_view = view;
            m_cropFilter = new ViewCropFilter(view);
            m_viewPlane = Plane.CreateByNormalAndOrigin(view.ViewDirection, view.Origin);
        }

        /// <summary>
        /// Call this once per element before filtering its edges; it replaces the curves from any
        /// previous element. A null elem throws.
        /// </summary>
        public void setElement(Element elem)
        {
            m_edgesInViewPlane.Clear();
            
            Options opt = new Options();
            opt.View = m_view;
            // References are not needed because these edges are used only as curves.
            opt.ComputeReferences = false;
            GeometryElement geoElem = elem.get_Geometry(opt);

            EdgeCollector collector = new EdgeCollector();
            // Only edges lying in the view plane become comparison curves.
            collector.addFilter(new ViewPlaneFilter(m_view));
            IList<GeometryObject> geoObjects = collector.collectGeometryObjects(geoElem);
            foreach (var geoObj in geoObjects)
            {
                Edge edge = geoObj as Edge;
                if (edge != null && edge.AsCurve() != null)
                {
                    // Works on a clone. Unbound, a line becomes infinite and an arc a full circle,
                    // so crossings with their extensions also count.
                    Curve c = edge.AsCurve().Clone();
                    c.MakeUnbound();
                    m_edgesInViewPlane.Add(c);
                }
            }
        }

        protected override bool subPassesFilter(GeometryObject geo)
        {
            if (geo == null)
            {
                throw new ArgumentNullException();
            }

            Edge edge = geo as Edge;
            if (edge == null)
            {
                throw new NotImplementedException("ViewPlaneFilter currently only supports edges.");
            }

            try
            {
                // With no comparison curves (setElement not called, or no edge in the plane) only
                // the crop box test applies. With comparison curves an edge that crosses one of them
                // must also pass the crop box test.
                if (m_edgesInViewPlane.Count > 0)
                {
                    // Attempts to orthogonally project the curve into the current sections' view plane.
                    // If such a projection exists it moves on to see if the edge intersects with any of the
                    // edges within the current section view plane.
                    // Otherwise it just doesn't pass the filter.

                    Curve c1 = null;
                    try
                    {
                        // A failed projection counts as no projection, and the edge fails.
                        c1 = CurveGeometryHelper.orthoProjectIntoPlane(edge.AsCurve(), m_viewPlane);
                    }
                    catch (Exception)
                    {
                        // Just curves that aren't directly on the plane can cause that error (Revit 2020.7.3 | Invalid Operation)
                        c1 = null;
                    }

                    if (c1 == null)
                    {
                        return false;
                    }

                    foreach (var c2 in m_edgesInViewPlane)
                    {
                        SetComparisonResult setCompRes;
                        try
                        {
                            // Overlap covers both crossing and coinciding curves; any other result
                            // moves on to the next curve.
                            setCompRes = c2.Intersect(c1);
                            // Overlap indicates that the edges intersect or overlap.
                            if (setCompRes == SetComparisonResult.Overlap)
                            {
                                return m_cropFilter.passesFilter(geo);
                            }
                        }
                        catch (Exception)
                        {
                            Debug.rvt_assert(false);
                            // A failing Intersect ends the check with false, leaving later curves
                            // untested.
                            return false;
                        }
                    }
                    return false;
                }

                // Otherwise we just fall back to the default implementation
                return m_cropFilter.passesFilter(geo);
            }
            catch (Exception e)
            {
                // Caught errors, including those from the crop filter, return false. The type
                // check above throws instead.
                Debug.rvt_assert(false);
                Application.Instance.logError("SectionViewEdgeFilter failed.", e);
                return false;
            }
        }
    }
}
