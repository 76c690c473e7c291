/*
 * Holds a cross-section outline as a cyclic list of Y/Z points with a fillet radius, plus optional
 * T-beam plate values and reinforcement lists. ToString turns the outline into rounded text, and
 * CreateUniqueString packs that text four characters per 16-bit char to make a compact key.
 * DetermineOffsetPolygon moves the prominent corners inward by the cover and merges corners too
 * close to keep apart. Both default reinforcement builders depend on it: columns get corner point
 * bars or a single peripheral layer, and beams get line bars along near-horizontal offset edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

using BrareRio.Analysis.Data;

namespace BrareRio.Analysis
{
    public class SectionGeometry
    {
        public List<List<CrossSectionPolygonPoint>> InnerBoundaries { get; set; }
        /// <summary>
        /// Read cyclically, with the last point joined back to the first; a point whose Radius is
        /// above 1e-2 in magnitude counts as a fillet point and is left out of the corner analysis.
        /// </summary>
        public List<CrossSectionPolygonPoint> OuterBoundary { get; set; } = new List<CrossSectionPolygonPoint>();
        /// <summary>
        /// Only a nonzero value adds the plate suffix to ToString.
        /// </summary>
        public double TBeamPlateThickness;
        public double TBeamPlateWidth;

        public List<CrossSectionPointReinforcement> PointReinforcements { get; set; }
        public List<CrossSectionLineReinforcement> LineReinforcements { get; set; }
        public List<CrossSectionPeriphericReinforcement> PeripheralReinforcements { get; set; }

        public SectionGeometry()
        {
        }

        /// <summary>
        /// Sections whose rounded outline and plate values match get the same string.
        /// </summary>
        public string CreateUniqueString()
        {
            return CompressNumericString(ToString());
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Each point becomes "Y,Z/" in thousandths; the +0.001 stops Math.Round's default
            // round-half-to-even, e.g. 0.0125 gives 12.501 and so 13 rather than 12.
            foreach (var p in OuterBoundary)
            {
                // int16 is enough for coordinates stored in millimetres; saving bytes here for long strings in URLs
                sb.AppendFormat("{0:F0},{1:F0}/", Math.Round(p.Y * 1000 + 0.001), Math.Round(p.Z * 1000 + 0.001));
            }

            // Plate values are scaled by 100, not 1000, and appended once after ":".
            if (TBeamPlateThickness != 0.0)
            {
                sb.AppendFormat(":{0:F0},{1:F0}", Math.Round(TBeamPlateThickness * 100 + 0.001), Math.Round(TBeamPlateWidth * 100 + 0.001));
            }

            return sb.ToString();
        }

        /// <summary>
        /// An empty OuterBoundary yields an inverted box, with min 1e30 above max -1e30.
        /// </summary>
        public BoundingBoxUV BoundingBox()
        {
            double ymin = 1e+30;
            double zmin = 1e+30;
            double ymax = -1e+30;
            double zmax = -1e+30;

            foreach (var p in OuterBoundary)
            {
                ymin = Math.Min(ymin, p.Y);
                zmin = Math.Min(zmin, p.Z);
                ymax = Math.Max(ymax, p.Y);
                zmax = Math.Max(zmax, p.Z);
            }
            return new BoundingBoxUV(ymin, zmin, ymax, zmax);
        }

        private string CompressNumericString(string str)
        {
            // < 4 bits are stored, starting at value 44 ("," which is the most common separator in the URL)
            // values >= 15 are stored as ASCII anyways, such that no ASCII value is mapped that need to be escaped and removed by UnescapeDataString()
            string sb = string.Empty;
            int i = 0;
            int bits = 0;
            int bit = 0;
            // Subtracting 44 maps ',' to 0, '-' to 1, '/' to 3, digits to 4..13 and ':' to 14, so
            // every character ToString can emit fits in 4 bits.
            int mumberDigit = 44;

            while (i < str.Length)
            {
                // Nibbles are packed lowest first; e.g. "12," gives 5, 6 and 0, so bits = 5 | 6<<4
                // = 0x65.
                bits += (str[i++] - mumberDigit) << bit;
                bit += 4;
                // A tail of fewer than four characters is emitted after the loop with its unused
                // high bits left at zero.
                if (bit >= 16)
                {
                    // Four nibbles fill one 16-bit char, which is emitted before the accumulator
                    // restarts.
                    sb += ((char)bits).ToString();
                    bit = 0;
                    bits = 0;
                }
            }
            // The "12," example ends with bit = 12, so char 0x65 is emitted here.
            if (bit > 0)
                sb += ((char)bits).ToString();
            return sb;
        }

        // performs offset + determine prominent corners of concrete polygon
        struct CornerData
        {
            public UV p0;       // start point of the corner
            public UV v0;       // vector toward prior point
            public UV bi;       // bisecting vector of the 2 edge vectors
            public UV pi;       // stirrup edge point

            /// <summary>
            /// Stores the corner's Z minus the centroid Z; its sign later picks the beam layer.
            /// </summary>
            public double zbary; // barycenter position
            public double alpha;// interior angle
            /// <summary>
            /// The cover on this corner's side of the centroid, i.e. the perpendicular inset wanted
            /// from both adjacent edges.
            /// </summary>
            public double bdist; // distance to stirrup edge from corner position 
            /// <summary>
            /// Set when this corner absorbed its neighbour during merging; it forces pointwise
            /// column bars.
            /// </summary>
            public bool IgnoredFillet;
        }

        /// <summary>
        /// Returns offset corners in boundary order; both cover values are distances measured
        /// perpendicular to the edges.
        /// </summary>
        private List<CornerData> DetermineOffsetPolygon(double rcover_top, double rcover_bottom)
        {
            double zbary = 0;
            List<CornerData> corners;

            // compute barycenter of concrete polygon
            {
                double A = 0;
                double S = 0;
                // Shoelace sums: A is the signed area and S its first moment about Z, starting
                // with the edge from the last point to the first.
                CrossSectionPolygonPoint p2 = OuterBoundary.Last();
                foreach (CrossSectionPolygonPoint p1 in OuterBoundary)
                {
                    double da = p2.Y * p1.Z - p1.Y * p2.Z;
                    A += 0.5 * da;
                    S += da * (p2.Z + p1.Z) / 6;
                    p2 = p1;
                }
                // The ratio is independent of orientation, since both sums flip sign together; a
                // unit square gives 0.5.
                zbary = S / A;
            }

            corners = new List<CornerData>();

            // offset corners
            for (int i = 0; i < OuterBoundary.Count; i++)
            {
                CrossSectionPolygonPoint p1 = OuterBoundary[i];
                // Only the corner analysis skips these points; they stay in OuterBoundary.
                if (Math.Abs(p1.Radius) > 1e-2)
                    continue;   // ignore points of fillet polygons for this analysis (they can still hold stirrup sections)

                CrossSectionPolygonPoint p0 = i == 0 ? OuterBoundary.Last() : OuterBoundary[i - 1];
                CrossSectionPolygonPoint p2 = i < OuterBoundary.Count - 1 ? OuterBoundary[i + 1] : OuterBoundary.First();

                UV v0 = new UV(p1.Y - p0.Y, p1.Z - p0.Z);
                UV v1 = new UV(p2.Y - p1.Y, p2.Z - p1.Z);
                double len0 = v0.GetLength();
                double len1 = v1.GetLength();
                if (len0 < 1e-2 || len1 < 1e-2)
                    continue; // no support for small edges

                v0 /= len0;
                v1 /= len1;

                double a = v0.AngleTo(v1);
                // A turn under 10 degrees adds no corner, so its neighbours connect directly.
                if (Math.Abs(a) < Math.PI / 180 * 10)
                    continue; // ignore nearly collinear (typically transition) points

                CornerData c;
                {
                    c.p0 = new UV(p1.Y, p1.Z);
                    c.v0 = v0;
                    // The range test on a picks which difference of unit vectors to normalize,
                    // flipping the bisector for turns outside (0, π).
                    c.bi = (((a < 0) || (a > Math.PI)) ? v0 - v1 : v1 - v0).Normalize();
                    c.alpha = Math.Abs(Math.PI - a) * 0.5;
                    // Corners with Z above the centroid use rcover_bottom and the rest use
                    // rcover_top.
                    c.bdist = p1.Z > zbary ? rcover_bottom : rcover_top;
                    c.zbary = p1.Z - zbary;
                    c.IgnoredFillet = false;

                    // Going bdist/sin(alpha) along the bisector keeps bdist from both edges; a
                    // right angle with 0.03 cover gives 0.0424.
                    double len = c.bdist / Math.Sin(c.alpha);
                    c.pi = c.p0 + c.bi * len;

                    corners.Add(c);
                }
            }

            // omit unnecessary corners
            for (int i = 0; i < corners.Count; i++)
            {
                //go forwards
                int j = i < corners.Count - 1 ? i + 1 : 0;
                // A corner and the next one are merged when their inset edge would shrink away
                // before reaching the cover depth.
                CornerData cA = corners[i];
                CornerData cB = corners[j];

                if (cA.alpha + cB.alpha < Math.PI) //convex
                {
                    double s = (cB.p0 - cA.p0).GetLength();
                    // t is the depth at which the two bisectors meet; with s = 0.02 and both alpha
                    // 60°, cot = 0.577 gives t = 0.0173, which is below a 0.03 cover, so they
                    // merge.
                    double t = s / (1.0 / Math.Tan(cA.alpha) + 1.0 / Math.Tan(cB.alpha));
                    if (t < cA.bdist)     // Indicator for sharp corner (filled by fillet polygon)
                    {
                        // sharpen angles
                        double aA = Math.PI - 2 * cA.alpha;
                        double aB = Math.PI - 2 * cB.alpha;
                        // aI is the triangle angle where the two outer edges, extended, meet;
                        // angles of 10 degrees or less are left unmerged.
                        double aI = Math.PI - (aA + aB);
                        if (Math.Abs(aI) > Math.PI / 180 * 10)
                        {
                            //new algo with determining new cA.pi analog to spreadsheets
                            double LAB = s * Math.Sin(aB) / Math.Sin(aI);
                            cA.p0 = cA.p0 + cA.v0 * LAB;
                            cA.bi = (cA.bi + cB.bi).Normalize();
                            cA.alpha = 0.5 * aI;
                            cA.pi = cA.p0 + cA.bi * cA.bdist / Math.Sin(cA.alpha);
                            cA.IgnoredFillet = true;
                            corners[i] = cA;
                            corners.RemoveAt(j);
                        }
                    }
                }
            }
            return corners;

        }

        /// <summary>
        /// On success exactly one tuple item is non-null; on an exception the warning is logged and
        /// both are null.
        /// </summary>
        public Tuple<CrossSectionPeriphericReinforcement, List<CrossSectionPointReinforcement>> CreateDefaultColumnReinforcement(int reinf_material, double bar_diameter, double rcover)
        {
            CrossSectionPeriphericReinforcement periph_ret = null;
            List<CrossSectionPointReinforcement> prefs_ret = null;

            try
            {
                int layer = 0;
                bool placeBarsPointwise = false;

                // identify reentrant corners, countable for 4 bar per corner
                List<CornerData> offed = DetermineOffsetPolygon(rcover, rcover);

                // check if reinforcements could be placed peripherically or point wise
                for (int i = 0; i < offed.Count; i++)
                {
                    CornerData cA = i == 0 ? offed.Last() : offed[i - 1];
                    CornerData cB = offed[i];

                    UV edge = cB.pi - cA.pi;

                    // One short offset edge (closing edge included) or merged corner switches the
                    // whole section to point bars.
                    if ((edge.GetLength() <= bar_diameter)
                        || cB.IgnoredFillet)
                        placeBarsPointwise = true;
                }
                if (placeBarsPointwise)
                {
                    prefs_ret = new List<CrossSectionPointReinforcement>();

                    for (int i = 0; i < offed.Count; i++)
                    {
                        CornerData cA = i == 0 ? offed.Last() : offed[i - 1];
                        CornerData cB = offed[i];
                        CornerData cC = i < offed.Count - 1 ? offed[i + 1] : offed.First();

                        UV edgeAB = cB.pi - cA.pi;
                        UV edgeBC = cC.pi - cB.pi;

                        // Two corners closer than a bar diameter share one bar at their midpoint,
                        // and C is then skipped.
                        if (edgeBC.GetLength() <= bar_diameter)
                        {
                            UV pm = 0.5 * (cB.pi + cC.pi);
                            prefs_ret.Add(new CrossSectionPointReinforcement(layer, pm.U, pm.V, bar_diameter));
                            i++; // skip C
                        }
                        else if (edgeAB.GetLength() > bar_diameter)
                        {
                            // B gets its own bar only when its incoming edge is longer than a bar
                            // diameter.
                            UV pt = cB.pi;

                            prefs_ret.Add(new CrossSectionPointReinforcement(layer, pt.U, pt.V, bar_diameter));
                        }
                    }
                }
                else
                {
                    // WORKAROUND: pointwise Reinforcement not supported by CAD Interface - use peripheral
                    CrossSectionPeriphericReinforcement perph = new CrossSectionPeriphericReinforcement();
                    {
                        perph.LayerId = 0;
                        perph.MaterialId = reinf_material;
                        perph.DistributionType = CrossSectionPeriphericReinforcement.DistributionTypeEnum.Peripherical;
                        perph.TorsionalContribution = CrossSectionPeriphericReinforcement.TorsionalContributionType.Considered;
                        // A zero cover becomes 30e-3 for this layer, while the offset polygon
                        // above used rcover unchanged.
                        perph.Cover = rcover == 0.0 ? 30e-3 : rcover;
                        perph.AsIsGivenAs = CrossSectionPeriphericReinforcement.ReinforcementMeasureType.CrossArea;
                        // Area of one bar, πd²/4; d = 0.02 gives about 3.14e-4.
                        perph.As = bar_diameter * bar_diameter * 0.25 * Math.PI;
                        perph.AsMax = 0.0;
                        perph.BarDiameter = bar_diameter;
                        perph.BarDistance = 100e-3;
                    }
                    periph_ret = perph;
                }
            }
            catch (Exception e)
            {
                Application.Instance.logWarning("Failed to determine reinforcement in cross section\n" + e.ToString());
            }
            return new Tuple<CrossSectionPeriphericReinforcement, List<CrossSectionPointReinforcement>>(periph_ret, prefs_ret);
        }

        /// <summary>
        /// Produces one line of bars per qualifying offset edge, and an empty list when fewer than
        /// two corners remain.
        /// </summary>
        public List<CrossSectionLineReinforcement> CreateDefaultBeamReinforcement(int reinforcement_material, double bar_diameter_bottom, double bar_diameter_top,
            double rcover_top, double rcover_bottom)
        {
            List<CrossSectionLineReinforcement> linefs_ret = new List<CrossSectionLineReinforcement>();

            // identify reentrant corners, countable for 4 bar per corner
            List<CornerData> offed = DetermineOffsetPolygon(rcover_top, rcover_bottom);

            // check if reinforcements could be placed peripherically or point wise
            if (offed.Count > 1 )
            {
                // Starting from the last corner makes the closing edge the first one tested.
                CornerData cA = offed.Last();
                foreach (CornerData cB in offed)
                {
                    UV edge = cB.pi - cA.pi;
                    // Requires a nonzero horizontal extent and a slope under 0.3, so vertical and
                    // steep edges get no bars.
                    if (Math.Abs(edge.U) > 1e-3 && (Math.Abs(edge.V / edge.U) < 3e-1))  // ignore also transition lines, i.e. if direction ratio to horizontal is >3:10 (17 degrees)
                    {
                        CrossSectionLineReinforcement line = new CrossSectionLineReinforcement();
                        {
                            line.MaterialId = reinforcement_material;
                            // Edges whose average offset is above the centroid go to layer 1 with
                            // the bottom diameter, and the rest go to layer 2.
                            if (0.5 * (cA.zbary + cB.zbary) > 0.0)    // sign convention: invert y (+z up) 
                            {
                                line.LayerId = 1;
                                line.BarDiameter = bar_diameter_bottom;
                            }
                            else
                            {
                                line.LayerId = 2;
                                line.BarDiameter = bar_diameter_top;
                            }

                            line.YA = cA.pi.U;
                            line.ZA = cA.pi.V;
                            line.YE = cB.pi.U;
                            line.ZE = cB.pi.V;

                            line.DistributionType = CrossSectionLineReinforcement.DistributionTypeEnum.Nodistance;
                            line.AsIsGivenAs = CrossSectionLineReinforcement.ReinforcementMeasureType.CrossArea;
                            line.TorsionalContribution = CrossSectionLineReinforcement.TorsionalContributionType.Considered;

                            line.BarDistance = 100e-3;
                            line.As = line.BarDiameter * line.BarDiameter * 0.25 * Math.PI;
                        }
                        linefs_ret.Add(line);
                    }
                    cA = cB;
                }
            }
            return linefs_ret;
        }
    }
}
