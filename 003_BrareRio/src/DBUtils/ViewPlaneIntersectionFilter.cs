/*
 * Keeps edges whose curves meet the plane through the view origin, with the view direction as its
 * normal; an edge only has to cross the plane, not lie in it as ViewPlaneFilter requires.
 */
using Autodesk.Revit.DB;
using System;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Filters those edges which are intersected by the given views plane.
    /// </summary>
    public class ViewPlaneIntersectionFilter : GeometryObjectFilterBase
    {
        private Plane m_viewPlane;

        public ViewPlaneIntersectionFilter(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException();
            }
            m_viewPlane = Plane.CreateByNormalAndOrigin(view.ViewDirection, view.Origin);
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

            // There is no try block here, so errors from the intersection test reach the caller
            // instead of failing the edge.
            return CurveGeometryHelper.intersectsPlane(edge.AsCurve(), m_viewPlane);
        }
    }
}
