using BrareRio.WPF.Math.Geo;
using BrareRio.Analysis.Data;
using System;
using System.Collections.Generic;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// This is the base class for all cross section data processors.
    /// A data processor translates BrareRio database for a cross section into a geometric form.
    /// </summary>
    public class CrossSectionDataProcessor
    {
        private int _ElbenorId = -1;

        /// <summary>
        /// Get id of the creosssection in the BrareRio database
        /// </summary>
        public int ElbenorId => _ElbenorId;

        public string Designation => _csData?.Designation ?? string.Empty;

        public virtual int ElbenorMaterialId => _csData?.IdMaterial ?? -1;

        public double CrossSectionalArea => _csData?.Physics?.A ?? 0.0;

        public double Ys => _csData?.Physics?.ys ?? 0.0;

        public double Zs => _csData?.Physics?.zs ?? 0.0;

        public double Iy => _csData?.Physics?.Iy ?? 0.0;

        public double Iz => _csData?.Physics?.Iz ?? 0.0;

        public Point2D GravityCenter => YzToXY(Ys, Zs);

        /// <summary>
        /// Both axes are mirrored: x = tx - y, y = ty - z. With translation (0.2, 0.3), the point y
        /// = 0.5, z = 0.1 maps to (-0.3, 0.2). XYToYz applies the same mirroring, so it undoes this
        /// mapping.
        /// </summary>
        protected Point2D YzToXY(double y_cdb, double z_cdb) => new Point2D(_ytoXOriginTranslation - y_cdb, _ztoYOriginTranslation - z_cdb);

        public (double y, double z) XYToYz(Point2D p) => (_ytoXOriginTranslation - p.X, _ztoYOriginTranslation - p.Y);

        /// <summary>A point of the drawing as a point of the member: x along the axis (0 in the section), y and z in the section.</summary>
        public Point3D ConvertDWGPointTo3D(System.Windows.Point p) { var (y, z) = XYToYz(new Point2D(p.X, p.Y)); return new Point3D(0.0, y, z); }

        /// <summary>
        /// This method can be overridden by derived Classes.
        /// </summary>
        /// <param name="xtrans"></param>
        /// <param name="ytrans"></param>
        protected virtual void SetYzToXYOriginTranslation(ref double xtrans, ref double ytrans)
        {
            GetBoundingBoxYzToXYCenterTranslation(_csData, ref xtrans, ref ytrans);
        }

        /// <summary>
        /// Yields the translation that centres the mirrored section box on (0,0). Example: Y 0..0.4
        /// and Z 0..0.6 give the mirrored box x -0.4..0, y -0.6..0, centre (-0.2, -0.3) and
        /// translation (0.2, 0.3). YzToXY then maps the box corners to (0.2, 0.3) and (-0.2, -0.3).
        /// </summary>
        public static void GetBoundingBoxYzToXYCenterTranslation(CrossSection csData, ref double xtrans, ref double ytrans)
        {
            // Null data leaves a zero translation, so YzToXY only mirrors.
            xtrans = 0d;
            ytrans = 0d;

            if(csData != null)
            {
                CrossSectionBoundingBox bbyz = csData.BoundingBox;
                // Each limit is negated and min and max are swapped, so the mirrored box stays
                // ordered.
                BoundingBox2D boundyz = new BoundingBox2D(-bbyz.YMax, -bbyz.ZMax, -bbyz.YMin, -bbyz.ZMin);

                xtrans = System.Math.Round(-boundyz.X(BoundingBox2D.Origin.Center), 5);
                ytrans = System.Math.Round(-boundyz.Y(BoundingBox2D.Origin.Center), 5);
            }

        }

        protected CrossSectionDataProcessor()
        {
        }

        protected CrossSectionDataProcessor(int crossSectionId, CrossSection csData)
        {
            // Ids must be positive. The parameterless constructor leaves ElbenorId at -1 and _csData
            // null, so the properties then return their defaults.
            if(crossSectionId <= 0)
                throw new ArgumentException("Invalid cross section identifier", nameof(crossSectionId));

            if (csData == null)
                throw new ArgumentNullException(nameof(csData));

            // store the id in case someone needs the id
            _ElbenorId = crossSectionId;

            _csData = csData;
            // Empty box and path. Derived constructors replace them once outline points are known.
            _boundingBox = new BoundingBox2D();
            _pathGeometry = new System.Windows.Media.PathGeometry();

            // This is a virtual call from the constructor, so an override runs before the derived
            // constructor body and cannot rely on derived fields. It must come before any YzToXY
            // call, which reads this translation.
            SetYzToXYOriginTranslation(ref _ytoXOriginTranslation, ref _ztoYOriginTranslation);
        }


        #region Values stored for internal usage

        private double _ytoXOriginTranslation;
        private double _ztoYOriginTranslation;

        protected CrossSection _csData;
        protected BoundingBox2D _boundingBox;
        protected System.Windows.Media.PathGeometry _pathGeometry;

        #endregion

        /// <summary>
        /// Get geometry, which relates to the cross section / profile and values stored in bounding box 
        /// </summary>
        /// <param name="origin">Point of related origin for moving (dsx, dsy) the geometry</param>
        /// <returns></returns>
        public System.Windows.Media.Geometry GetGeometry(BoundingBox2D.Origin origin)
        {
            double dsx = _boundingBox.X(origin);
            double dsy = _boundingBox.Y(origin);

            return GetGeometry(dsx, dsy);
        }

        /// <summary>
        /// Generating the WPF Geometry for the cross section.
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <returns></returns>
        public virtual System.Windows.Media.Geometry GetGeometry(double dx = 0.0, double dy = 0.0) 
        {
            return GetGeometryOfPathGeometry(dx, dy);
        }

        protected System.Windows.Media.Geometry GetGeometryOfPathGeometry(double dx = 0.0, double dy = 0.0)
        {
            if (_pathGeometry == null)
                return null;

            // Figures are collected into a new PathGeometry, so each call returns a separate
            // geometry object.
            System.Windows.Media.PathGeometry ret = new System.Windows.Media.PathGeometry();
            foreach (System.Windows.Media.PathFigure pf in _pathGeometry.Figures)
            {
                ret.Figures.Add(pf.Moved(dx, dy));
            }

            return ret;
        }

        protected System.Windows.Media.Geometry GetGeometryOfPathGeometry(Transform2D tf2D)
        {
            if (_pathGeometry == null)
                return null;

            System.Windows.Media.PathGeometry ret = new System.Windows.Media.PathGeometry();
            foreach (System.Windows.Media.PathFigure pf in _pathGeometry.Figures)
            {
                ret.Figures.Add(pf.Transformed(tf2D));
            }

            return ret;
        }

        public virtual System.Windows.Media.Geometry GetGeometry(Transform2D tf2D)
        {
            return GetGeometryOfPathGeometry(tf2D);
        }


        /// <summary>
        /// Must be overridden by derived classes to generate oultine points.
        /// The points are "not" placed at the origin of orientation (which is always (0,0)) system.
        /// The transform by (dx, dy) moves the points as "growing" values to the right and upwards.
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <returns></returns>
        public virtual List<Point2D> GetOutlinePoints(double dx = 0.0, double dy = 0.0)
        {
            return new List<Point2D>();
        }

        /// <summary>
        /// This is a method to be used by the renderer.
        /// Generates a list of lines, ready to draw.
        /// </summary>
        /// <returns></returns>
        public virtual List<Line2D> GetOutlineEdges()
        {
            return GetOutlinePoints().ToClosedPolyline();
        }

        /// <summary>
        /// Property represents the ability of creating inner boundaries, also know as holes.
        /// </summary>
        public virtual bool HasInnerBoundaryAbility => false;

        /// <summary>
        /// Return the set of points of inner boundaries. If the concept of innner boundaries (holes) is unable of giving back
        /// points of hole, <code>null</code> will be returned. Method must be overridden in derived classes to give back somethig differen.
        /// The points are "not" placed at the origin of orientation (which is always (0,0)) system.
        /// The transform by (dx, dy) moves the points as "growing" values to the right and upwards.
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <returns></returns>
        public virtual List<List<Point2D>> GetInnerBoundariesPoints(double dx = 0.0, double dy = 0.0)
        {
            return null;
        }

        /// <summary>
        /// Get the bounding box of the cross section.
        /// </summary>
        /// <param name="origin"></param>
        /// <returns></returns>
        public BoundingBox2D GetBoundingBox(BoundingBox2D.Origin origin)
        {
            // Shifts the box so the chosen origin point lands on (0,0). Example: x 1..3 with
            // Center becomes -1..1.
            double dsx = -_boundingBox.X(origin);
            double dsy = -_boundingBox.Y(origin);

            return new BoundingBox2D(_boundingBox.MinX + dsx, _boundingBox.MinY + dsy, _boundingBox.MaxX + dsx, _boundingBox.MaxY + dsy);
        }

        /// <summary>
        /// Get the bounding box of the cross section.
        /// </summary>
        /// <returns></returns>
        public BoundingBox2D GetBoundingBox()
        {
            // A new box is returned, so callers cannot change the stored one.
            return new BoundingBox2D(_boundingBox.MinX, _boundingBox.MinY, _boundingBox.MaxX, _boundingBox.MaxY);
        }

        public static CrossSectionDataProcessor Create(int crossSectionId, CrossSection csData)
        {
            // Type patterns are tested top to bottom. A derived type must come before its base
            // type, or its case is never reached.
            switch (csData)
            {
                case BrareRio.Analysis.Data.CrossSectionRectangularColumn csRectColumn:
                    return new RectangularColumnCrossSectionDataProcessor(crossSectionId, csRectColumn, null);

                case BrareRio.Analysis.Data.CrossSectionRectangularTBeam csRectTBeam:
                    return new TBeamCrossSectionDataProcessor(crossSectionId, csRectTBeam, null);

                case BrareRio.Analysis.Data.CrossSectionRectangularBeam csRectBeam:
                    return new RectangularBeamCrossSectionDataProcessor(crossSectionId, csRectBeam, null);

                case BrareRio.Analysis.Data.CrossSectionCircular cs:
                    return new CircularCrossSectionDataProcessor(crossSectionId, cs, null);

                case BrareRio.Analysis.Data.CrossSectionSteelProfile cs:
                    return new SteelProfileDataProcessor(crossSectionId, csData);

                case BrareRio.Analysis.Data.CrossSectionPolygonal cs:
                    if (cs.HasReinforcementAbility)
                        return new ConcretePolygonalCrossSectionDataProcessor(crossSectionId, cs, null);
                    else
                        return new PolygonalCrossSectionDataProcessor(crossSectionId, cs);

                // Unspecified and null data give no processor without asserting; any other unknown
                // type asserts and also returns null. Callers must handle null.
                case BrareRio.Analysis.Data.CrossSectionUnspecified cs:
                    return null;

                case null:
                    return null;

                default:
                    BrareRio.WPF.PublicResources.Instance.AssertService?.Invoke(false, "Unkown cross section specification");
                    return null;
            }
        }

        public PolygonalCrossSectionGeometry CreatePolygonalCrossSectionGeometry(IEnumerable<CrossSectionPolygonPoint> bound)
        {
            var ret = new PolygonalCrossSectionGeometry();

            int i = 0;
            foreach (var b in bound)
            {
                var p = YzToXY(b.Y, b.Z);
                ret.Add(p.X, p.Y);
                ++i;
            }

            // The polygon is closed only if it has at least one point, so empty input returns an
            // empty, unclosed geometry.
            if (i > 0)
                ret.Close();

            return ret;
        }

    }
}
