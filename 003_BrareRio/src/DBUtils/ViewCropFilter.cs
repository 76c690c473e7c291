/*
 * Tests whether an edge reaches into a view's crop box, with the box captured once at
 * construction.
 */
using Autodesk.Revit.DB;
using System;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Filters those edges not within the given views crop box in its displayed section
    /// </summary>
    public class ViewCropFilter : GeometryObjectFilterBase
    {
        private View m_view;
        private BoundingBox m_viewBoundingBox;

        public ViewCropFilter(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException();
            }
            m_view = view;
            if (view.CropBox != null)
            {
                var viewCropBox = view.CropBox;

                // For plan views the crop box is widened to run from -1000 to 1000 in Z, so in
                // effect only the X and Y extent limits edges.
                if (view is ViewPlan)
                {
                    var absoluteMin = new XYZ(viewCropBox.Min.X, viewCropBox.Min.Y, -1000);
                    var absoluteMax = new XYZ(viewCropBox.Max.X, viewCropBox.Max.Y, 1000);

                    viewCropBox.Min = absoluteMin;
                    viewCropBox.Max = absoluteMax;
                }

                m_viewBoundingBox = new BoundingBox(viewCropBox);
            }
        }

        protected override bool subPassesFilter(GeometryObject geo)
        {
            if (geo == null)
            {
                throw new ArgumentNullException();
            }

            // Views without a crop box reject everything, even when cropping is off, because this
            // check comes first.
            if (m_viewBoundingBox == null)
            {
                return false;
            }

            // With cropping off every object passes, edge or not, and no edge check is made.
            if (!m_view.CropBoxActive)
            {
                return true;
            }

            Edge edge = geo as Edge;
            if (edge == null)
            {
                throw new NotImplementedException("ViewCropFilter currently only supports edges.");
            }

            // An edge passes when isPartiallyInside reports its curve as at least partly in the
            // box.
            var x = m_viewBoundingBox.isPartiallyInside(edge.AsCurve());
            return x;
        }
    }
}
