using BrareRio.WPF.Math.Geo;
using BrareRio.Analysis.Data;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Proccessor to get data from polygonal cross sections.
    /// </summary>
    public class PolygonalCrossSectionDataProcessor : CrossSectionDataProcessor
    {
        protected PolygonalCrossSectionGeometry _geoProxy;

        public PolygonalCrossSectionDataProcessor() { }

        // Constructor is needed for "concrete polygonal cs"
        public PolygonalCrossSectionDataProcessor(PolygonalCrossSectionGeometry csGeometry) 
        {
            if (csGeometry == null)
                throw new System.ArgumentNullException(nameof(csGeometry), "Mandatory argument!");

            _geoProxy = csGeometry;
            _pathGeometry = _geoProxy?.GetPathGeometry();
            _boundingBox = _geoProxy?.BoundingBox;
        }

        public PolygonalCrossSectionDataProcessor(int crossSectionId, CrossSection csData) : base(crossSectionId, csData) 
        {
            TransferOutlinePoints(csData);
        }

        /// <summary>
        /// Must run after the base constructor, because YzToXY needs the translation it sets.
        /// </summary>
        protected void TransferOutlinePoints(CrossSection  csData)
        {
            var outer = csData.GetOuterBoundaryPoints();
            // With no outer points _geoProxy stays null and the base's empty path and box remain.
            // GetOutlinePoints then returns an empty list.
            if(outer?.Count > 0)
            {
                _geoProxy = new PolygonalCrossSectionGeometry();
                foreach (var o in outer)
                {
                    var p = YzToXY(o.Y, o.Z);
                    _geoProxy.Add(p.X, p.Y);
                }

                // close the path
                _geoProxy.Close();

                // Proxy is used by base processor
                // => Path geometry can now be created
                _pathGeometry = _geoProxy.GetPathGeometry();

                // store the bounding box of the cross section
                _boundingBox = _geoProxy.BoundingBox;
            }
        }

        /// <summary>
        /// This method return the outline points, moved by (dx, dy).
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<Point2D> GetOutlinePoints(double dx = 0.0, double dy = 0.0)
        {
            return _geoProxy?.GetPoints(dx, dy) ?? new System.Collections.Generic.List<Point2D>();
        }
    }
}
