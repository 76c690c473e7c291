/*
 * Keeps edges whose curves lie in the plane through the view origin, with the view direction as
 * its normal. SectionViewEdgeFilter uses it to gather an element's edges in a section's cut plane.
 */
using Autodesk.Revit.DB;
using System;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// This filter filters those edges which lie in the given views plane.
    /// </summary>
    public class ViewPlaneFilter : GeometryObjectFilterBase
    {
        private Plane m_viewPlane;

        public ViewPlaneFilter(View view)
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
                // Thrown before the try block, so a non-edge is not caught here and reaches the
                // caller.
                throw new NotImplementedException("ViewPlaneFilter currently only supports edges.");
            }

            try
            {
                return GeometryHelper.liesInPlane(m_viewPlane, edge.AsCurve());
            }
            catch (Exception e)
            {
                // Errors from the plane test are reported and logged, and the edge fails.
                Debug.rvt_assert(false);
                Application.Instance.logError("ViewPlaneFilter failed.", e);
                return false;
            }
        }
    }
}
