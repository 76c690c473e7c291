/*
 * Converts a concrete cross-section's reinforcement data into rebar placing specifications and
 * back, and supplies the drawing outline for rectangular, column, beam and T-beam sections.
 * ReinforcedCrossSectionDataProcessor reads point, line and boundary reinforcements from _csData,
 * converting each Y/Z coordinate to X/Y. Its CreateData overloads reverse that conversion and map
 * distribution settings back to data enums. Its constructor builds the per-section rebar
 * processors through the virtual InitializeRebarDataProcessors, so each subclass chooses how
 * rebars are grouped. The rectangular subclasses round dimensions and set _boundingBox, and the
 * T-beam subclass replaces the rectangle with a polygon.
 */
namespace BrareRio.Analysis.UI
{
    using Data;
    using BrareRio.WPF.Math.Geo;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    public class ReinforcedCrossSectionDataProcessor : CrossSectionDataProcessor
    {

        /// <summary>
        /// Set only by the parameterised constructor, which uses
        /// ReinforcementDefaultPolicy.Instance when null is passed; CreateData reads rebar areas
        /// from it.
        /// </summary>
        protected readonly IReinforcementPolicies _reinfPolicies;

        public IReinforcementPolicies ReinforcementPolicies => _reinfPolicies;

        /// <summary>
        /// Stays null after the parameterless constructor; it is created on the first
        /// AddRebarCrossSectionDataProcessor call or by InitializeRebarDataProcessors.
        /// </summary>
        protected List<CrossSectionRebarDataProcessor> _rebarDataProcessors = null;

        /// <summary>
        /// Spacings are rounded to this many decimals when they are read from data, e.g.
        /// 0.1500000001 becomes 0.15.
        /// </summary>
        private const int decimals = 5;


        /// <summary>
        /// Gets an enumerator of reference of the list of CrossSectionRebarDataProcessor .
        /// </summary>
        /// <returns>IEnumerator that references to the actual lise</returns>
        public IEnumerator<CrossSectionRebarDataProcessor> GetRebarCrossSectionDataProcessor()
        {

            // With no list yet, an enumerator over a new empty list is returned, so callers never
            // get null.
            if (_rebarDataProcessors == null)
            {
                return new List<CrossSectionRebarDataProcessor>().GetEnumerator();
            } 
            else
                return _rebarDataProcessors.GetEnumerator();
        }

        public void AddRebarCrossSectionDataProcessor(CrossSectionRebarDataProcessor rebarDataProcessor)
        {
            // A null argument is ignored rather than stored, so the list holds only real
            // processors.
            if (rebarDataProcessor != null)
            {
                if (_rebarDataProcessors == null)
                {
                    _rebarDataProcessors = new List<CrossSectionRebarDataProcessor>();
                }
                _rebarDataProcessors.Add(rebarDataProcessor);
            }
        }

        /// <summary>
        /// Yields -1 when _csData is null or has no reinforcement material id.
        /// </summary>
        private int ElbenorIdReinforcementMaterial => _csData?.IdReinforcementMaterial ?? -1;


        private int ElbenorIdShearReinforcementMaterial => _csData?.IdShearReinforcementMaterial ?? -1;


        public ReinforcedCrossSectionDataProcessor() : base() { }


        public ReinforcedCrossSectionDataProcessor(int crossSectionId, CrossSection csData, IReinforcementPolicies policies) : base(crossSectionId, csData)
        {
            // Null policies fall back to the shared default instance, so CreateData can call
            // ReinforcementPolicies without a null check.
            _reinfPolicies = policies ?? ReinforcementDefaultPolicy.Instance;
            // This virtual call runs the most derived override before any derived constructor
            // body. An override may only rely on state set by the base constructors, such as
            // _csData and ElbenorId.
            _rebarDataProcessors = InitializeRebarDataProcessors(csData);
        }


        /// <summary>
        /// Produces at most one processor that covers every reinforcement point. A section with no
        /// points gets an empty list, not null.
        /// </summary>
        public virtual List<CrossSectionRebarDataProcessor> InitializeRebarDataProcessors(CrossSection csData)
        {
            var rebarDataProcs = new List<CrossSectionRebarDataProcessor>();
            if (csData.GetAllReinforcementPoints().Count > 0)
            {
                rebarDataProcs.Add(new CrossSectionRebarDataProcessor(ElbenorId, csData));
            }
            return rebarDataProcs;
        }


        /// <summary>
        /// Specs are appended in a fixed order: all point reinforcements, then all line
        /// reinforcements, then boundary reinforcements loop by loop. Every Y/Z pair passes through
        /// YzToXY, so the specs live in drawing coordinates.
        /// </summary>
        public List<RebarPlacingSpecification> CreateRebarPlacingSpecificationsFromData()
        {
            var list = new List<RebarPlacingSpecification>();
            var ptrspecs = _csData.GetPointReinforcements();
            var layrspecs = _csData.GetLineReinforcements();
            var bndryspecs = _csData.GetBoundaries();

            foreach (var ptrspec in ptrspecs)
            {
                var particularSpec = new CdbPointReinforcementSpec()
                {
                    Diameter     = ptrspec.BarDiameter,
                    LayerNumber  = ptrspec.LayerId,
                    Location     = new Point2D(YzToXY(ptrspec.Y, ptrspec.Z))
                };
                list.Add(particularSpec);

            }

            foreach (var layrspec in layrspecs)
            {
                var particularSpec = new CdbLineReinforcementSpec()
                {
                    Line            = new Line2D(YzToXY(layrspec.YA, layrspec.ZA), YzToXY(layrspec.YE, layrspec.ZE)),
                    LayerNumber     = layrspec.LayerId,
                    Diameter        = layrspec.BarDiameter,
                    Spacing         = Math.Round(layrspec.BarDistance, decimals)
                };
                // Even keeps the Even distribution. Every centered variant becomes Full, and its
                // omitted ends are expressed as flags. For example, CenteredWithoutFirstAndLast
                // sets both OmitStart and OmitEnd.
                if(layrspec.DistributionType == CrossSectionReinforcementLayout.DistributionTypeEnum.Even)
                {
                    particularSpec.Distribution = CdbLineReinforcementSpec.DistributionType.Even;
                }
                else
                {
                    particularSpec.Distribution = CdbLineReinforcementSpec.DistributionType.Full;
                    if (layrspec.DistributionType == CrossSectionReinforcementLayout.DistributionTypeEnum.CenteredWithoutFirst ||
                        layrspec.DistributionType == CrossSectionReinforcementLayout.DistributionTypeEnum.CenteredWithoutFirstAndLast)
                    {
                        // The flags are OR-ed in, so a type that matches both checks ends up with
                        // both bits set.
                        particularSpec.DistributionConstraints |= CdbLineReinforcementSpec.FullDistributionConstraints.OmitStart;
                    }
                    if (layrspec.DistributionType == CrossSectionReinforcementLayout.DistributionTypeEnum.CenteredWithoutLast ||
                        layrspec.DistributionType == CrossSectionReinforcementLayout.DistributionTypeEnum.CenteredWithoutFirstAndLast)
                    {
                        particularSpec.DistributionConstraints |= CdbLineReinforcementSpec.FullDistributionConstraints.OmitEnd;
                    }
                }
                particularSpec.TorsionalContribution = layrspec.TorsionalContribution.ToSpecificationType();

                list.Add(particularSpec);
            }

            foreach (var bndryspec in bndryspecs)
            {
                // Loops without points are skipped, because no edge lengths could be measured for
                // them.
                if (bndryspec.Points.Count != 0)
                {
                    // One spec is produced per boundary reinforcement entry, so a loop with two
                    // layers yields two specs that share its points.
                    foreach (var bReinf in bndryspec.BoundaryReinforcement)
                    {
                        CdbBoundaryReinforcementSpec specClass = new CdbBoundaryReinforcementSpec()
                        {
                            LayerNumber = bReinf.LayerId,
                            Diameter = bReinf.BarDiameter,
                            Spacing = Math.Round(bReinf.BarDistance, decimals),
                            BoundaryDistance = bReinf.Cover
                        };
                        if (bndryspec.Type == CrossSectionBoundaryLoop.LoopType.Hole)
                        {
                            // Hole loops are flagged for reversal, while outer loops keep their
                            // stored point order.
                            specClass.ReverseBoundary = true;
                        }

                        specClass.BoundaryPoints = bndryspec.Points.Select(p => new CdbBoundaryReinforcementSpec.BoundaryPoint()
                        {
                            Point = new Point2D(YzToXY(p.Y, p.Z)),
                            BoundaryDistance = bReinf.Cover
                        })
                        .ToArray();

                        // Edge lengths come from the converted points. The longest edge decides
                        // whether the spacing leaves room for any intermediate bar.
                        var edges = Polygon2D.Create(specClass.BoundaryPoints.Select(p => p.Point)).ToSegments();
                        double maxEdgeLength = edges.Max(e => e.Length);
                        // Example: a 0.4 x 0.4 loop whose BarDistance is 0.5 exceeds the 0.4
                        // longest edge. It therefore becomes Full with intermediate bars dropped,
                        // and the switch below is skipped.
                        if (bReinf.BarDistance > maxEdgeLength)  // Longer than longest edge: Drop all intermediate rebars
                        {
                            specClass.Distribution = CdbBoundaryReinforcementSpec.DistributionType.Full;
                            specClass.DropIntermediateRebars = true;
                        }
                        else
                        {
                            switch (bReinf.DistributionType)
                            {
                                // Centered variants that omit only one end collapse to Full, so
                                // that one-end omission is not carried into the boundary spec.
                                case CrossSectionReinforcementLayout.DistributionTypeEnum.CenteredWithoutLast:
                                case CrossSectionReinforcementLayout.DistributionTypeEnum.CenteredWithoutFirst:
                                case CrossSectionReinforcementLayout.DistributionTypeEnum.Centered:
                                    specClass.Distribution = CdbBoundaryReinforcementSpec.DistributionType.Full;
                                    break;
                                case CrossSectionReinforcementLayout.DistributionTypeEnum.CenteredWithoutFirstAndLast:
                                    specClass.Distribution = CdbBoundaryReinforcementSpec.DistributionType.Ins;
                                    break;
                                case CrossSectionReinforcementLayout.DistributionTypeEnum.Even:
                                    specClass.Distribution = CdbBoundaryReinforcementSpec.DistributionType.Even;
                                    break;
                                // Any unlisted distribution type is treated as Even.
                                default:
                                    specClass.Distribution = CdbBoundaryReinforcementSpec.DistributionType.Even;
                                    break;
                            }
                        }
                        specClass.TorsionalContribution = bReinf.TorsionalContribution.ToSpecificationType();
                        list.Add(specClass);

                    }

                }
            }
            return list;
        }

        /// <summary>
        /// The point is converted back from X/Y to Y/Z, and the spec's layer and diameter are
        /// carried over.
        /// </summary>
        public CrossSectionPointReinforcement CreateData(CdbPointReinforcementSpec prspec, int materialId)
        {
            System.ValueTuple<double, double> v = XYToYz(prspec.Location);
            return new CrossSectionPointReinforcement(prspec.LayerNumber, v.Item1, v.Item2, prspec.Diameter);
        }

        /// <summary>
        /// Both line endpoints are converted back to Y/Z. The cross-sectional area comes from the
        /// policy's rebar specification for the diameter, scaled by 1e-4. For example, a
        /// SectionalArea of 3.14 gives As = 0.000314, and an unknown diameter gives 0.0.
        /// </summary>
        public CrossSectionLineReinforcement CreateData(CdbLineReinforcementSpec lrspec, int materialId)
        {
            (double yA, double zA) = XYToYz(lrspec.Line.GetEndPoint(0));
            (double yE, double zE) = XYToYz(lrspec.Line.GetEndPoint(1));

            var data = new CrossSectionLineReinforcement()
            {
                YA              = yA,
                ZA              = zA,
                YE              = yE,
                ZE              = zE,
                BarDiameter     = lrspec.Diameter,
                BarDistance     = lrspec.Spacing,
                LayerId         = lrspec.LayerNumber,
                MaterialId      = materialId,
                TorsionalContribution = lrspec.TorsionalContribution.ToDataType(),
                AsIsGivenAs     = CrossSectionReinforcementLayout.ReinforcementMeasureType.PerMeterExternalSurface,
                As              = ReinforcementPolicies.GetRebarSpecification(lrspec.Diameter)?.SectionalArea * 1e-4 ?? 0.0
            };
            // This reverses the mapping used when specs are read. Even stays Even, and Full is
            // resolved by its omit constraints, with no constraint giving Centered.
            if (lrspec.Distribution == CdbLineReinforcementSpec.DistributionType.Even)
            {
                data.DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.Even;
            }
            else
            {
                // The switch compares the whole flag value, so only the exact combinations listed
                // match, and anything else falls to Centered.
                switch (lrspec.DistributionConstraints)
                {
                    case CdbLineReinforcementSpec.FullDistributionConstraints.OmitStartEnd:
                        data.DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.CenteredWithoutFirstAndLast;
                        break;
                    case CdbLineReinforcementSpec.FullDistributionConstraints.OmitStart:
                        data.DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.CenteredWithoutFirst;
                        break;
                    case CdbLineReinforcementSpec.FullDistributionConstraints.OmitEnd:
                        data.DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.CenteredWithoutLast;
                        break;
                    default:
                        data.DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.Centered;
                        break;
                }
            }
            return data;
        }

        /// <summary>
        /// The area is derived the same way as for line reinforcement, from the policy's sectional
        /// area for the diameter scaled by 1e-4, or 0.0 when no specification exists.
        /// </summary>
        public CrossSectionPeriphericReinforcement CreateData(CdbBoundaryReinforcementSpec brspec, int materialId)
        {
            CrossSectionPeriphericReinforcement data = new CrossSectionPeriphericReinforcement()
            {
                LayerId          = brspec.LayerNumber,
                BarDiameter      = brspec.Diameter,
                BarDistance      = brspec.Spacing,
                Cover            = brspec.BoundaryDistance,
                MaterialId       = materialId,
                TorsionalContribution = brspec.TorsionalContribution.ToDataType(),
                AsIsGivenAs      = CrossSectionReinforcementLayout.ReinforcementMeasureType.PerMeterExternalSurface,
                As               = ReinforcementPolicies.GetRebarSpecification(brspec.Diameter)?.SectionalArea * 1e-4 ?? 0.0
        };
            // Example: with a 0.4 longest edge, the spacing is stored as 0.6. Reading it back, 0.6
            // exceeds 0.4, so the spec is again marked to drop intermediate bars.
            if (brspec.DropIntermediateRebars)  // Find longest edge lenth and add margin
            {
                var edges = Polygon2D.Create(brspec.Boundary).ToSegments();
                double maxEdgeLength = edges.Max(edge => edge.Length);
                data.DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.Centered;
                data.BarDistance = 1.5 * maxEdgeLength; // Distance is larger than longest edge.
            }
            // This runs after the drop branch and sets DistributionType again from Distribution. A
            // dropped spec built by CreateRebarPlacingSpecificationsFromData is Full, so it stays
            // Centered.
            switch (brspec.Distribution)
            {
                case CdbBoundaryReinforcementSpec.DistributionType.Full:
                    data.DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.Centered;
                    break;
                case CdbBoundaryReinforcementSpec.DistributionType.Ins:
                    data.DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.CenteredWithoutFirstAndLast;
                    break;
                case CdbBoundaryReinforcementSpec.DistributionType.Even:
                    data.DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.Even;
                    break;
            }
            return data;
        }
    }



    /// <summary>
    /// A solid rectangle centred on the origin. Width and height are read once in the constructor,
    /// after the base constructor has already built the rebar processors.
    /// </summary>
    public class RectangularCrossSectionDataProcessor : ReinforcedCrossSectionDataProcessor
    {
        private double _width, _height;
        private double _x0, _y0;

        public double Width => _width;

        public double Height => _height;

        public double X0 => _x0;

        public double Y0 => _y0;


        public RectangularCrossSectionDataProcessor() : base()
        {
            // All dimensions stay zero, so geometry from this instance has no extent.
            _width = _height = _x0 = _y0 = 0.0;
        }

        public RectangularCrossSectionDataProcessor(int crossSectionId, CrossSectionRectangular csData, IReinforcementPolicies policies) : base(crossSectionId, csData, policies)
        {
            // Dimensions are rounded to 5 decimals. The bounding box is symmetric about the
            // origin; for example, 0.4 x 0.6 gives (-0.2, -0.3) to (0.2, 0.3).
            _width = Math.Round(csData.Width, 5);
            _height = Math.Round(csData.Height, 5);
            double halfWidth = 0.5 * _width;
            double halfHeight = 0.5 * _height;
            _boundingBox = new BoundingBox2D(-halfWidth, -halfHeight, halfWidth, halfHeight);
        }

        /// <summary>
        /// Builds at most one processor covering all reinforcement points, the same grouping the
        /// base class uses.
        /// </summary>
        public override List<CrossSectionRebarDataProcessor> InitializeRebarDataProcessors(CrossSection csData)
        {
            var rebarDataProcs = new List<CrossSectionRebarDataProcessor>();
            if (csData.GetAllReinforcementPoints().Count > 0)
            {
                rebarDataProcs.Add(new CrossSectionRebarDataProcessor(ElbenorId, csData));
            }
            return rebarDataProcs;
        }

        public override Geometry GetGeometry(double dx = 0.0, double dy = 0.0)
        {
            // The rectangle is centred on (dx, dy), so the default arguments centre it on the
            // origin.
            var X0 = -0.5 * _width + dx;
            var Y0 = -0.5 * _height + dy;
            RectangleGeometry geometry = new RectangleGeometry(new System.Windows.Rect(X0, Y0, _width, _height));
            return geometry;
        }

        public override Geometry GetGeometry(Transform2D tf2D)
        {
            // Get scaled values:
            double scaledWidth = tf2D.Transform(_width);
            double scaledHeight = tf2D.Transform(_height);

            RectangleGeometry geometry = new RectangleGeometry(new System.Windows.Rect(0.0, 0.0, scaledWidth, scaledHeight));
            return geometry;
        }

        public override List<Point2D> GetOutlinePoints(double dx = 0.0, double dy = 0.0)
        {
            double X0 = -0.5 * _width + dx;
            double Y0 = -0.5 * _height + dy;
            // The compound assignments run in initializer order, so each corner builds on the
            // previous one. For a 0.4 x 0.6 section at the origin, this gives (-0.2,-0.3),
            // (0.2,-0.3), (0.2,0.3), (-0.2,0.3).
            List<Point2D> pts = new List<Point2D>(4)
            {
                new Point2D(X0, Y0),
                new Point2D(X0 += _width, Y0),
                new Point2D(X0, Y0 += _height),
                new Point2D(X0 -= _width, Y0)
            };
            return pts;
        }
    }





    /// <summary>
    /// Adds column bar parameters to the rectangle. The bar diameter is rounded to 7 decimals and
    /// the boundary offset to 5.
    /// </summary>
    public class RectangularColumnCrossSectionDataProcessor : RectangularCrossSectionDataProcessor
    {
        private double _barDiameter;
        private double _boundaryOffset;

        public double BarDiameter => _barDiameter;

        public double BoundaryOffset => _boundaryOffset;

        /// <summary>
        /// When _csData is not a rectangular column, this falls back to 1, and BarBundeled falls
        /// back to false.
        /// </summary>
        public int CornerFactor => (_csData as CrossSectionRectangularColumn)?.CornerFactor ?? 1;

        public bool BarBundeled => (_csData as CrossSectionRectangularColumn)?.BarBundeled ?? false;


        public RectangularColumnCrossSectionDataProcessor(int crossSectionId, CrossSectionRectangularColumn csData, IReinforcementPolicies policies) : base(crossSectionId, csData, policies)
        {
            _barDiameter = Math.Round(csData.BarDiameter, 7);
            _boundaryOffset = Math.Round(csData.BoundaryOffset, 5);
        }
    }





    /// <summary>
    /// Beam bar values are read from _csData on every access and rounded: diameters to 7 decimals,
    /// offsets and the maximum distance to 5. Each getter requires _csData to be a
    /// CrossSectionRectangularBeam.
    /// </summary>
    public class RectangularBeamCrossSectionDataProcessor : RectangularCrossSectionDataProcessor
    {

        public double BarDiameterLower => Math.Round((_csData as CrossSectionRectangularBeam).BarDiameterLower, 7);

        public double BarDiameterUpper => Math.Round((_csData as CrossSectionRectangularBeam).BarDiameterUpper, 7);

        public double BoundaryOffsetLower => Math.Round((_csData as CrossSectionRectangularBeam).BoundaryOffsetLower, 5);

        public double BoundaryOffsetUpper => Math.Round((_csData as CrossSectionRectangularBeam).BoundaryOffsetUpper, 5);

        public double MaxBarDistance => Math.Round((_csData as CrossSectionRectangularBeam).MaxBarDistance, 5);


        public RectangularBeamCrossSectionDataProcessor(int crossSectionId, CrossSectionRectangularBeam csData, IReinforcementPolicies policies) : base(crossSectionId, csData, policies)
        {

        }

        public override List<CrossSectionRebarDataProcessor> InitializeRebarDataProcessors(CrossSection csData)
        {
            var rebarDataProcs = new List<CrossSectionRebarDataProcessor>();
            // The null-conditional Count means a null point list yields an empty processor list.
            // The processor is built from _csData rather than the argument.
            if (csData.GetAllReinforcementPoints()?.Count > 0)
            {
                rebarDataProcs.Add(new CrossSectionRebarDataProcessor(ElbenorId, _csData));
            }
            return rebarDataProcs;
        }
    }



    /// <summary>
    /// A T-shaped section whose outline comes from the stored boundary points when there are any,
    /// and from the web and plate dimensions otherwise. Drawing and outline calls go through that
    /// polygon rather than the rectangle.
    /// </summary>
    public class TBeamCrossSectionDataProcessor : RectangularBeamCrossSectionDataProcessor
    {
        private PolygonalCrossSectionGeometry _geoProxy;
        private double _plateThickness;
        private double _plateWidth;

        public double PlateThickness => _plateThickness;

        public double PlateWidth => _plateWidth;

        public bool UpstandBeam => (_csData as CrossSectionRectangularTBeam)?.UpstandBeam ?? false;


        public TBeamCrossSectionDataProcessor(int crossSectionId, CrossSectionRectangularTBeam csData, IReinforcementPolicies policies) : base(crossSectionId, csData, policies)
        {
            _plateThickness = Math.Round(csData.PlateThickness, 5);
            _plateWidth = Math.Round(csData.PlateWidth, 5);

            // Stored boundary points are converted from Y/Z to X/Y and closed into a polygon.
            // Without points, the parametric T shape is used.
            var outerBoundaryPnts = csData.GetOuterBoundaryPoints();
            if (outerBoundaryPnts?.Count > 0)
            {
                _geoProxy = new PolygonalCrossSectionGeometry();
                foreach (var p in outerBoundaryPnts)
                {
                    var p2 = YzToXY(p.Y, p.Z);
                    _geoProxy.Add(p2.X, p2.Y);
                }
                _geoProxy.Close();
            }
            else
            {
                _geoProxy = CreateGeometryParametric(Width, PlateWidth, Height, PlateThickness);
            }
            // These replace the rectangular bounding box set by the base constructor, so bounds
            // and drawing follow the T outline.
            _boundingBox = _geoProxy.BoundingBox;
            _pathGeometry = _geoProxy.GetPathGeometry();
        }


        /// <summary>
        /// Builds a T whose centroid lies at y = 0. The web runs the full height h and the plate
        /// adds (bf - bw) * tf. Example: bw=0.3, h=0.6, bf=1.0, tf=0.2 gives areas 0.18 and 0.14,
        /// so zm = (0.054 + 0.07) / 0.32 = 0.3875.
        /// </summary>
        public static PolygonalCrossSectionGeometry CreateGeometryParametric(double bw, double bf, double h, double tf)
        {
            var area_webdnworant = bw * h;
            var area_platedwnrt = (bf - bw) * tf;
            var z_webdnworant = 0.5;
            var zm = (0.5 * h * area_webdnworant + (h - 0.5 * tf) * area_platedwnrt) / (area_webdnworant + area_platedwnrt); // Center of gravity, measured from bottom of web
            var zoffst = zm / h;
            // The outline starts at the web's lower-left corner, at (-bw/2, -zm). With the example
            // values this is (-0.15, -0.3875), and the top edge ends at 0.2125.
            double startx = -bw * z_webdnworant;
            double starty = -h * zoffst;

            var geometry = new PolygonalCrossSectionGeometry();
            geometry.Add(startx, starty);
            // The path goes counter-clockwise: up the web's right side, out to the right plate
            // edge, across the plate top, then back in along the plate's underside to the web's
            // left side.
            geometry.AddStep(bw, 0.0).AddStep(0.0, h - tf).AddStep(0.5 * (bf - bw), 0.0);
            geometry.AddStep(0.0, tf).AddStep(-bf, 0.0).AddStep(0.0, -tf).AddStep(0.5 * (bf - bw), 0.0).Close();
            return geometry;
        }

        /// <summary>
        /// Rebar processors are split by layer here, rather than one processor covering all points.
        /// </summary>
        public override List<CrossSectionRebarDataProcessor> InitializeRebarDataProcessors(CrossSection csData)
        {
            return CrossSectionRebarDataProcessor.CreateSeparatedByLayer(ElbenorId, _csData);
        }

        public override Geometry GetGeometry(double dx = 0.0, double dy = 0.0)
        {
            // Both overrides draw from the path geometry built in the constructor, so a stored
            // outline and a parametric one are handled alike.
            return GetGeometryOfPathGeometry(dx, dy);
        }

        public override Geometry GetGeometry(Transform2D tf2D)
        {
            return GetGeometryOfPathGeometry(tf2D);
        }

        public override List<Point2D> GetOutlinePoints(double dx = 0.0, double dy = 0.0)
        {
            // An empty list is returned when there is no polygon.
            return _geoProxy?.GetPoints(dx, dy) ?? new List<Point2D>();
        }
    }
}
