/*
 * Turns a cross section's reinforcement points into rebar spots, each a center in the drawing's XY
 * plane plus a diameter. Every spot added also widens the inherited bounding box by the bar's full
 * circle. The public constructor takes every bar. CreateSeparatedByLayer builds one processor per
 * distinct layer id through the private constructor, which keeps only the points of that layer.
 * The stored spots feed the count, location and mean-diameter queries. They are also drawn as WPF
 * circle geometries, either shifted by an offset or mapped through a Transform2D.
 */
using BrareRio.Analysis.Data;
using BrareRio.WPF.Math.Geo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Cross section rebar data processor.
    /// </summary>
    public sealed class CrossSectionRebarDataProcessor : CrossSectionDataProcessor
    {
        /// <summary>
        /// Spot centers and diameters; AddRebarSpot, AddRebarSpots and ClearRebarSpots change this
        /// list and _boundingBox together so the box keeps covering the spots.
        /// </summary>
        List<RebarSpot> _rebarSpots = new List<RebarSpot>();

        public CrossSectionRebarDataProcessor(int crossSectionId, CrossSection csData) : base(crossSectionId, csData)
        {
            foreach (var data in csData.GetAllReinforcementPoints())
            {
                // Section Y and Z are mapped into drawing X and Y before the spot is stored, so
                // all later geometry works in drawing coordinates.
                var pt = YzToXY(data.Y, data.Z);
                var x = pt.X;
                var y = pt.Y;
                // Diameters are rounded to seven decimals, so 0.0120000004 is stored as 0.012.
                var diameter = Math.Round(data.BarDiameter, 7);
                AddRebarSpot(x, y, diameter);
            }
        }

        /// <summary>
        /// Special constructor for a unique layer's bar ids only.
        /// This constructor is private and not to be confused with the more generic.
        /// </summary>
        private CrossSectionRebarDataProcessor (int crossSectionId, CrossSection csData, int layerID) : base(crossSectionId, csData)
        {
            // Same conversion as the public constructor, but only points whose LayerId equals the
            // requested layer become spots.
            foreach (var data in csData.GetAllReinforcementPoints().Where
                (data => { return (data.LayerId == layerID);})) 
            {
                var pt = YzToXY(data.Y, data.Z);
                var x = pt.X;
                var y = pt.Y;
                var diameter = Math.Round(data.BarDiameter, 7);
                AddRebarSpot(x, y, diameter);
            }
        }


        /// <summary>
        /// Reads the cross section data and produces an individual processor for each reinforcement layer.
        /// </summary>
        public static List<CrossSectionRebarDataProcessor> CreateSeparatedByLayer(int crossSectionId, CrossSection csData)
        {
            var processors = new List<CrossSectionRebarDataProcessor>();

            // A null section or a null point list gives an empty list instead of an exception.
            if (csData?.GetAllReinforcementPoints() == null)
            {
                return processors;
            }
            // Layer ids of all points, repeats included; the Distinct calls below reduce them, so
            // points on layers 1, 1 and 2 give two processors, one per layer.
            var uniqLayerIDs =
                from data in csData.GetAllReinforcementPoints()
                select data.LayerId;

            if(uniqLayerIDs.Distinct().Count() == 0)
            {
                return processors;
            }

            // The list is sized up front to the number of distinct layers, one processor each.
            processors.Capacity = uniqLayerIDs.Distinct().Count();

            foreach (var layerID in uniqLayerIDs.Distinct())
            {
                processors.Add(new CrossSectionRebarDataProcessor (crossSectionId, csData, layerID));
            }

            return processors;                
        }



        IEnumerable<RebarSpot> RebarSpots
        {
            get
            {
                return _rebarSpots.AsEnumerable();
            }
        }

        /// <summary>
        /// The arguments named y and z are stored as the spot's x and y. The box grows by the
        /// square around the circle, so center (10, 5) with diameter 2 adds corners (9, 4) and (11,
        /// 6).
        /// </summary>
        CrossSectionRebarDataProcessor AddRebarSpot(double y, double z, double diameter)
        {
            _rebarSpots.Add(new RebarSpot()
            {
                x = y,
                y = z,
                d = diameter
            });

            double r = diameter * 0.5;
            _boundingBox.Add(y - r, z - r);
            _boundingBox.Add(y + r, z + r);

            // Returning the processor lets calls be chained.
            return this;
        }

        void AddRebarSpots(IEnumerable<RebarSpot> spots)
        {
            _rebarSpots.AddRange(spots);
            foreach (var pt in spots)
            {
                double r = pt.d * 0.5;
                _boundingBox.Add(pt.x - r, pt.y - r);
                _boundingBox.Add(pt.x + r, pt.y + r);
            }
        }

        void ClearRebarSpots ()
        {
            _rebarSpots.Clear();
            // The bounding box is replaced as well, so it no longer covers the removed spots.
            _boundingBox = new BoundingBox2D();
        }

        public int GetRebarCount()
        {
            return _rebarSpots.Count;
        }

        public List<Point2D> GetRebarLocations()
        {
            return _rebarSpots.Select(s => { return new Point2D(s.x, s.y); }).ToList();
        }

        public double GetRebarDiameter()
        {
            // Mean over all spots; with no spots LINQ's Average throws InvalidOperationException.
            return _rebarSpots.Average(r => r.d);
        }

        public override int ElbenorMaterialId
        {
            get
            {
                // Gives -1 when no section data is held.
                return _csData?.IdReinforcementMaterial ?? -1;
            }
        }

        /// <summary>
        /// dx and dy are subtracted from every center, and each circle's radius is half the bar
        /// diameter.
        /// </summary>
        public override System.Windows.Media.Geometry GetGeometry(double dx = 0.0, double dy = 0.0)
        {
            var gg = new GeometryGroup();
            foreach (var spot in _rebarSpots)
            {
                gg.Children.Add(new EllipseGeometry()
                {
                    Center = new Point(spot.x - dx, spot.y - dy),
                    RadiusX = 0.5 * spot.d,
                    RadiusY = 0.5 * spot.d
                });
            }
            return gg;
        }


        public override System.Windows.Media.Geometry GetGeometry (Transform2D tf2D)
        {
            var gg = new GeometryGroup();
            foreach (var spot in _rebarSpots)
            {
                var pt = new Point2D (spot.x, spot.y);
                // The center is transformed in place, and the radius goes through the same
                // transform so circles scale with the view.
                tf2D.Transform(ref pt);
                var r = tf2D.Transform(0.5 * spot.d);

                gg.Children.Add(new EllipseGeometry()
                {
                    Center = new Point(pt.X, pt.Y),
                    RadiusX = r,
                    RadiusY = r
                });
            }
            return gg;
        }


        protected override void SetYzToXYOriginTranslation (ref double xoff, ref double yoff)
        {
            // The origin offset is taken from the center of the section's bounding box.
            CrossSectionDataProcessor.GetBoundingBoxYzToXYCenterTranslation (_csData, ref xoff, ref yoff);
        }

        /// <summary>
        /// Draws any given spots as they are, with no offset and no bounding-box change.
        /// </summary>
        public static System.Windows.Media.Geometry CreateRebarGeometry(IEnumerable<RebarSpot> rebarSpots)
        {
            var gg = new GeometryGroup();
            foreach (var spot in rebarSpots)
            {
                gg.Children.Add(new EllipseGeometry()
                {
                    Center = new Point(spot.x, spot.y),
                    RadiusX = 0.5 * spot.d,
                    RadiusY = 0.5 * spot.d
                });
            }
            return gg;
        }


    }
}
