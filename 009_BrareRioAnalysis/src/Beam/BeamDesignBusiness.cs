// The model queries of the beam design (missing from the repo): written from their callers BeamDesignCmd,
// BeamDesignDataModelBusiness and AnalysisDesignWorkflow.Beam.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.UI;
using BrareRio.DB;
using BrareRio.WPF;
using static BrareRio.Analysis.BuildingGraph;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Reads a beam (a chain of girders of the building graph) for the beam design: its segments,
    /// supports, design locations and level. Locations are in m along the whole chain.
    /// </summary>
    public static class BeamDesignBusiness
    {
        /// <summary>Grids this close (m) to a support name it.</summary>
        private const double SupportSnapWidth = 0.5;

        /// <summary>The effective depth as a share of the cross section's height.</summary>
        private const double EffectiveDepthRatio = 0.9;

        /// <summary>The analytical line of the node's beam, else the line of its system member.</summary>
        private static Line GetAxis(Document doc, Node node)
        {
            var line = (doc.GetElement(node.Member) as FamilyInstance)?.GetAnalyticalModel()?.GetCurve() as Line;
            if (line != null)
                return line;
            var st = node.StructuralMember as StructuralLineMember;
            if (st?.CoordinateSystem == null || st.Length <= 0)
                return null;
            return Line.CreateBound(st.CoordinateSystem.Origin, st.CoordinateSystem.Origin + st.CoordinateSystem.BasisX * st.Length);
        }

        private static double GetLength(Document doc, Node node)
        {
            return (node.StructuralMember as StructuralLineMember)?.Length ?? GetAxis(doc, node)?.Length ?? 0.0;
        }

        /// <summary>
        /// The nodes in their order along the beam: by the position of their midpoints along the
        /// first beam's direction. Nodes without an axis keep their place at the end.
        /// </summary>
        public static List<Node> SortAlongBeam(Document doc, List<Node> nodes)
        {
            var axes = nodes.Select(n => (Node: n, Axis: GetAxis(doc, n))).ToList();
            var first = axes.FirstOrDefault(a => a.Axis != null).Axis;
            if (first == null)
                return nodes.ToList();
            XYZ origin = first.GetEndPoint(0);
            XYZ dir = first.Direction;
            return axes.OrderBy(a => a.Axis == null ? double.MaxValue : ((a.Axis.GetEndPoint(0) + a.Axis.GetEndPoint(1)) * 0.5 - origin).DotProduct(dir))
                       .Select(a => a.Node).ToList();
        }

        /// <summary>Walks the chain: each node with its start along the beam (internal units) and its axis.</summary>
        private static IEnumerable<(Node Node, double Start, double Length, Line Axis)> Walk(Document doc, IEnumerable<Node> nodes)
        {
            double start = 0.0;
            foreach (Node nd in nodes)
            {
                double length = GetLength(doc, nd);
                yield return (nd, start, length, GetAxis(doc, nd));
                start += length;
            }
        }

        /// <summary>One segment per beam of the chain with its cross section and that section's material.</summary>
        public static List<BeamDesignDlgData.Segment> GetBeamSegments(Document doc, CrossSectionReader cs_reader, IEnumerable<Node> nodes)
        {
            var segments = new List<BeamDesignDlgData.Segment>();
            foreach (var w in Walk(doc, nodes))
            {
                int cs_id = (w.Node.StructuralMember as StructuralLineMember)?.CrossSectionId ?? 0;
                int material = 0;
                using (CrossSection cs = cs_reader?.ReadSection(cs_id))
                {
                    if (cs != null)
                        material = cs.IdMaterial;
                }
                segments.Add(new BeamDesignDlgData.Segment
                {
                    Start = Units.ft2m(w.Start),
                    End = Units.ft2m(w.Start + w.Length),
                    CrossSectionId = cs_id,
                    Material = material,
                });
            }
            return segments;
        }

        /// <summary>The level whose elevation is nearest to the start of the beam; null without levels.</summary>
        public static Level GetNearestLevel(Document doc, IEnumerable<Node> nodes)
        {
            Line axis = nodes.Select(n => GetAxis(doc, n)).FirstOrDefault(a => a != null);
            if (axis == null)
                return null;
            double z = axis.GetEndPoint(0).Z;
            return new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>()
                                                    .OrderBy(l => Math.Abs(l.Elevation - z)).FirstOrDefault();
        }

        /// <summary>
        /// The supports of the beam (where the members that support it meet it) and the design
        /// locations: one at each support (named by the grids there) and one in the middle of
        /// each span between two supports.
        /// </summary>
        public static void GetSupportsAndDesignLocations(Document doc, CrossSectionReader cs_reader, MaterialReader mt_reader, IEnumerable<Node> nodes,
                                                         List<BeamDesignDlgData.SupportData> supports, SortedObservableCollection<BeamDesignLocation> locations)
        {
            var found = new List<BeamDesignDlgData.SupportData>();
            foreach (var w in Walk(doc, nodes))
            {
                if (w.Axis == null)
                    continue;
                XYZ start = w.Axis.GetEndPoint(0);
                XYZ dir = w.Axis.Direction;
                foreach (Relation rel in w.Node.FindRelations(r => (r.Type & Relation.TypeEnum.ToSupportingElement) != 0))
                {
                    foreach (Connector con in rel.Connectors ?? new List<Connector>())
                    {
                        XYZ p = con is ConnectorPoint cp ? cp.Geometry?.Coord
                              : con is ConnectorLinear cl && cl.Geometry != null ? (cl.Geometry.GetEndPoint(0) + cl.Geometry.GetEndPoint(1)) * 0.5
                              : null;
                        if (p == null)
                            continue;
                        double along = Math.Max(0.0, Math.Min(w.Length, (p - start).DotProduct(dir)));
                        double location = Units.ft2m(w.Start + along);
                        if (found.Any(s => BeamDesignLocation.IsEqualLocation(s.Location, location)))
                            continue;
                        found.Add(new BeamDesignDlgData.SupportData
                        {
                            Location = location,
                            LocationMark = GetGridLocationMark(doc, SnapBox(p, SupportSnapWidth)),
                            SupportWidth = GetSupportWidth(cs_reader, rel.Target),
                        });
                    }
                }
            }
            found.Sort((a, b) => a.Location.CompareTo(b.Location));
            supports.AddRange(found);

            foreach (var s in found)
                locations.Add(new BeamDesignLocation(s.Location, null, s.LocationMark, s.LocationMark) { SectionType = DesignBendingType.SUPP });
            for (int i = 1; i < found.Count; i++)
                locations.Add(new BeamDesignLocation((found[i - 1].Location + found[i].Location) * 0.5, null, string.Empty, string.Empty) { SectionType = DesignBendingType.SECT });
        }

        /// <summary>The width of the supporting member: a column's cross section, a wall's thickness, else 0.2 m.</summary>
        private static double GetSupportWidth(CrossSectionReader cs_reader, Node support)
        {
            if (support?.StructuralMember is StructuralAreaMember area && area.ThicknessConstant > 0)
                return area.ThicknessConstant;
            if (support?.StructuralMember is StructuralLineMember line && cs_reader != null)
            {
                using (CrossSection cs = cs_reader.ReadSection(line.CrossSectionId))
                {
                    if (cs?.BoundingBox != null && cs.BoundingBox.YMax - cs.BoundingBox.YMin > 0)
                        return cs.BoundingBox.YMax - cs.BoundingBox.YMin;
                }
            }
            return 0.2;
        }

        private static DBUtils.BoundingBox SnapBox(XYZ p, double snapwidth)
        {
            double snw = Units.m2ft(snapwidth);
            return new DBUtils.BoundingBox { Min = new XYZ(p.X - snw, p.Y - snw, p.Z), Max = new XYZ(p.X + snw, p.Y + snw, p.Z) };
        }

        /// <summary>
        /// The shear design locations: on both sides of each support, half the support's width
        /// plus the effective depth of the cross section there away from its middle, as far as
        /// they lie on the beam.
        /// </summary>
        public static List<BeamDesignLocation> GetShearDesignLocations(CrossSectionReader cs_reader, IEnumerable<BeamDesignLocation> locations,
                                                                       List<BeamDesignDlgData.SupportData> supports)
        {
            var result = new List<BeamDesignLocation>();
            var all = locations.ToList();
            if (all.Count == 0)
                return result;
            double min = all.Min(l => l.Location);
            double max = all.Max(l => l.Location);
            foreach (var s in supports)
            {
                var at = all.FirstOrDefault(l => BeamDesignLocation.IsEqualLocation(l.Location, s.Location));
                double depth = EffectiveDepthRatio * (at?.CrossSectionIds ?? new List<int>()).Select(id => GetHeight(cs_reader, id)).DefaultIfEmpty(0.0).Max();
                foreach (double x in new[] { s.Location - s.SupportWidth * 0.5 - depth, s.Location + s.SupportWidth * 0.5 + depth })
                {
                    if (x < min || x > max || result.Any(r => BeamDesignLocation.IsEqualLocation(r.Location, x)))
                        continue;
                    result.Add(new BeamDesignLocation(x, at?.CrossSectionIds, string.Empty, string.Empty) { SectionType = DesignBendingType.SHEA });
                }
            }
            return result;
        }

        private static double GetHeight(CrossSectionReader cs_reader, int id)
        {
            using (CrossSection cs = cs_reader?.ReadSection(id))
                return cs?.BoundingBox == null ? 0.0 : cs.BoundingBox.ZMax - cs.BoundingBox.ZMin;
        }

        /// <summary>
        /// The place of the design code among the codes the beam design knows; negative for a
        /// code it does not know.
        /// </summary>
        public static int IsSupportedDesignCode(string readableName)
        {
            if (string.IsNullOrWhiteSpace(readableName))
                return -1;
            var known = Enum.GetValues(typeof(DesignCodeCountry)).Cast<DesignCodeCountry>()
                            .Select(c => DesignCodeProvider.Create(c).ReadableName).Where(n => !string.IsNullOrEmpty(n)).ToList();
            return known.IndexOf(readableName);
        }

        /// <summary>A location at a support is designed as a support section; the others keep their own type.</summary>
        public static DesignBendingType GetBendingTypeFromDlgData(BeamDesignLocation location, IEnumerable<BeamDesignDlgData.SupportData> supports)
        {
            if (supports != null && supports.Any(s => BeamDesignLocation.IsEqualLocation(s.Location, location.Location)))
                return DesignBendingType.SUPP;
            return location.SectionType;
        }

        /// <summary>
        /// The next free design element number: one above the highest of the designs given, or
        /// of the beam designs of the catalogue when none are given.
        /// </summary>
        public static int GetNextDesignElementSLN(IEnumerable<BeamDesignItem> designs)
        {
            designs = designs ?? AnalysisDesignManager.Instance.GetTypedDesignItems<BeamDesignItem>();
            return designs.Select(d => d.DesignElementSLN).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// The names of the grids that pass through the box in plan, sorted and joined by "/";
        /// empty when none does.
        /// </summary>
        public static string GetGridLocationMark(Document doc, DBUtils.BoundingBox bbox)
        {
            XYZ c = (bbox.Min + bbox.Max) * 0.5;
            double reach = Math.Max(bbox.Max.X - bbox.Min.X, bbox.Max.Y - bbox.Min.Y) * 0.5;
            var names = new FilteredElementCollector(doc).OfClass(typeof(Grid)).Cast<Grid>()
                .Where(g => g.Curve != null && PlanDistance(g.Curve, c) <= reach)
                .Select(g => g.Name).Where(n => !string.IsNullOrEmpty(n)).OrderBy(n => n).ToList();
            return string.Join("/", names);
        }

        /// <summary>The distance in plan from the point to the curve's chord.</summary>
        private static double PlanDistance(Curve curve, XYZ p)
        {
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double len2 = dx * dx + dy * dy;
            double t = len2 < 1e-12 ? 0.0 : Math.Max(0.0, Math.Min(1.0, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            double ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
            return Math.Sqrt(ex * ex + ey * ey);
        }
    }
}
