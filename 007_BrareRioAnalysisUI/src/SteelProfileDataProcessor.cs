/*
 * Turns a steel profile record into outline points and WPF geometry, and fills in round profiles
 * that carry no stored outline. The constructor checks the record type. For a round profile
 * without outline points it sets only the bounding box; otherwise the outline goes into the
 * polygon proxy inherited from the polygonal processor. The overridden methods branch on the shape
 * type. Round profiles are drawn as circles or rings straight from Value1 and Value3, scaled by
 * 0.001. Pipes are drawn as the stored outline minus a scaled copy of itself, and every other
 * shape as the stored path geometry.
 */
using BrareRio.WPF.Math.Geo;
using BrareRio.Analysis.Data;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Proccessor to get data from steel profiles.
    /// </summary>
    public class SteelProfileDataProcessor : PolygonalCrossSectionDataProcessor
    {
        public SteelProfileDataProcessor(int crossSectionId, CrossSection csData) : base(crossSectionId, csData) 
        {
            // The base constructors have already run by this point; a record of any other type is
            // rejected here with an ArgumentException.
            var steelData = (csData as BrareRio.Analysis.Data.CrossSectionSteelProfile) ?? throw new System.ArgumentException("Wrong argument type!");

            // determine, if outer boundary exists
            var outer = csData.GetOuterBoundaryPoints();
            if (outer == null || outer.Count == 0)
            {
                // check standard profiles and create the points manually
                if (steelData.ShapeType == CrossSectionSteelProfile.ShapeTypeEnum.Round)
                {
                    // Value1 is used as the diameter: for Value1 = 100 the radius is 0.05, and the
                    // box spans -0.05 to 0.05 on both axes, centred on the origin.
                    var r = steelData.Value1 * 0.5 * 0.001;
                    _boundingBox.Add(-r, -r).Add(r, r);
                }
            }
            else
            {
                // Profiles that do carry outline points are drawn from the polygon proxy, as in
                // the polygonal processor.
                TransferOutlinePoints(csData);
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
            if (_csData is CrossSectionSteelProfile cs)
            {
                if (cs.ShapeType == CrossSectionSteelProfile.ShapeTypeEnum.Round)
                {
                    // moving
                    double dsx = -dx;
                    double dsy = -dy;

                    // generate points for a circle
                    const int n = 16;

                    var r = cs.Value1 * 0.5 * 0.001;

                    var ret = new System.Collections.Generic.List<Point2D>(n);
                    Angle da = Angle.Angle_2PI / n;
                    // The points are spaced by 2π/16 and start half a step in, at 11.25°, so no
                    // vertex falls on an axis; each is offset by (-dx, -dy), the same centre the
                    // round geometry uses.
                    var a0 = da * 0.5;
                    for (int i = 0; i < n; ++i)
                    {
                        var a = a0 + da * i;

                        ret.Add(new Point2D(r * a.Cos + dsx, r * a.Sin + dsy));
                    }

                    return ret;
                }
                else
                {
                    return _geoProxy?.GetPoints(dx, dy) ?? new System.Collections.Generic.List<Point2D>();
                }
            }

            return new System.Collections.Generic.List<Point2D>();
        }

        /// <summary>
        /// This method returns the geometry, moved by (dx, dy).
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <returns></returns>
        public override System.Windows.Media.Geometry GetGeometry(double dx = 0.0, double dy = 0.0)
        {
            if (_csData is CrossSectionSteelProfile cs)
            {
                if (cs.ShapeType == CrossSectionSteelProfile.ShapeTypeEnum.Round)
                {
                    var p = new Point2D(-dx, -dy);

                    var r = cs.Value1 * 0.5 * 0.001;
                    var egOuter = new System.Windows.Media.EllipseGeometry() { Center = new System.Windows.Point(p.X, p.Y), RadiusX = r, RadiusY = r };
                    // A wall thickness in Value3 above 0.01 turns the circle into a ring. With
                    // Value1 = 200 and Value3 = 10 the outer radius is 0.1 and the inner 0.09, and
                    // the Xor combine leaves only the band between them.
                    if (cs.Value3 > 0.01)
                    {
                        var rInner = (cs.Value1 * 0.5 - cs.Value3) * 0.001;
                        var egInner = new System.Windows.Media.EllipseGeometry() { Center = new System.Windows.Point(p.X, p.Y), RadiusX = rInner, RadiusY = rInner };

                        return new System.Windows.Media.CombinedGeometry(System.Windows.Media.GeometryCombineMode.Xor, egOuter, egInner);
                    }

                    return egOuter;
                }
                else if (cs.ShapeType == CrossSectionSteelProfile.ShapeTypeEnum.Pipe)
                {
                    var eg = GetGeometryOfPathGeometry(dx, dy);

                    // create the equivalent line rectangle
                    var ro = cs.Value1 * 0.001;
                    var ri = cs.Value1 * 0.001;
                    // th is twice the wall thickness because ro is built from the full Value1
                    // rather than half of it, so the ratio below equals inner size over outer
                    // size.
                    var th = cs.Value3 * 0.002;

                    // Example: Value1 200 and Value3 10 give ro = 0.2 and th = 0.02, so scale =
                    // 0.18 / 0.2 = 0.9.
                    double scale = (ro - th) / ro;
                    var sctf = Transform2D.CreateScale(scale);
                    // The inner copy is the stored path scaled about the coordinate origin and
                    // then shifted by (-dx, -dy); Xor with the outer outline leaves the wall band.
                    var egInner = new System.Windows.Media.GeometryGroup()
                    {
                        Children = new System.Windows.Media.GeometryCollection { GetGeometryOfPathGeometry(sctf) },
                        Transform = new System.Windows.Media.TranslateTransform(-dx, -dy)
                    };

                    return new System.Windows.Media.CombinedGeometry(System.Windows.Media.GeometryCombineMode.Xor, eg, egInner);
                }
                else
                {
                    return GetGeometryOfPathGeometry(dx, dy);
                }
            }

            return null;
        }

        /// <summary>
        /// This method returns the geometry, transformed by tf2D.
        /// </summary>
        /// <param name="tf2D"></param>
        /// <returns></returns>
        public override System.Windows.Media.Geometry GetGeometry(Transform2D tf2D)
        {
            if (_csData is CrossSectionSteelProfile cs)
            {
                if (cs.ShapeType == CrossSectionSteelProfile.ShapeTypeEnum.Round)
                {
                    Point2D p0 = new Point2D(0, 0);
                    // The circle centre is the origin mapped through tf2D, and both radii go
                    // through the scalar overload of Transform, so the circle follows the
                    // transform's placement and size.
                    tf2D.Transform(ref p0);

                    var r = tf2D.Transform(cs.Value1 * 0.5 * 0.001);
                    var egOuter = new System.Windows.Media.EllipseGeometry() { Center = new System.Windows.Point(p0.X, p0.Y), RadiusX = r, RadiusY = r };
                    if (cs.Value3 > 0.01)
                    {
                        var rInner = tf2D.Transform((cs.Value1 * 0.5 - cs.Value3) * 0.001);
                        var egInner = new System.Windows.Media.EllipseGeometry() { Center = new System.Windows.Point(p0.X, p0.Y), RadiusX = rInner, RadiusY = rInner };

                        return new System.Windows.Media.CombinedGeometry(System.Windows.Media.GeometryCombineMode.Xor, egOuter, egInner);
                    }

                    return egOuter;
                }
                else if (cs.ShapeType == CrossSectionSteelProfile.ShapeTypeEnum.Pipe)
                {
                    var eg = GetGeometryOfPathGeometry(tf2D);

                    // create the equivalent line rectangle
                    var ro = cs.Value1 * 0.001;
                    var ri = cs.Value1 * 0.001;
                    var th = cs.Value3 * 0.002;


                    double scale = (ro - th) / ro;
                    var sctf = Transform2D.CreateScale(scale);
                    // The scale is composed with tf2D so the inner copy lands in the same frame as
                    // the outer outline produced from tf2D alone.
                    var tfi = tf2D * sctf;

                    var egInner = GetGeometryOfPathGeometry(tfi);

                    return new System.Windows.Media.CombinedGeometry(System.Windows.Media.GeometryCombineMode.Xor, eg, egInner);
                }
                else
                {
                    // Every other shape type uses the stored path geometry, transformed figure by
                    // figure, or null when no path geometry is held.
                    return GetGeometryOfPathGeometry(tf2D);
                }
            }

            return null;
        }

    }
}
