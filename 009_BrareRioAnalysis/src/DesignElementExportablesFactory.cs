/*
 * Builds design-element exportables for structural walls. Walls sharing a core assignment are
 * merged into one vertical core element, and walls flagged for their own design element become
 * single-wall elements. For a core, the walls are grouped by level, and each level gets a weighted
 * centre, a height and principal second moments; sorting the levels by centre height then fixes
 * the element's start point, end point and relative level positions. Either kind of element may
 * get a cross-section, traced from the wall axis lines in a horizontal plane and offset by half
 * the wall thickness, with reinforcement laid along it. An experimental-mode flag, read once and
 * shared by all instances, chooses between line and peripheral reinforcement.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Exportables;
using BrareRio.DBUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis
{
    /*
     * This class creates DesignElements from structural walls.
     */
    class DesignElementExportablesFactory
    {
        /// <summary>
        /// Levels are looked up here by id for each wall.
        /// </summary>
        private Document _document;
        /// <summary>
        /// Static, so the experimental-mode lookup runs only in the first constructor call, and
        /// every later instance reuses the cached answer.
        /// </summary>
        private static Boolean? _experimentalModeEnabled = null;

        /// <summary>
        /// Added to the core axis start height and subtracted from its end height, which pulls the
        /// axis in at both ends.
        /// </summary>
        private readonly double _tolerance_vertical_offset;

        public DesignElementExportablesFactory(Document document)
        {
            _document = document;
            if (!_experimentalModeEnabled.HasValue) { _experimentalModeEnabled = Registry.isExperimentalModeEnabled(@"Software\BrareRio\FEAX"); }
        }

        /// <summary>
        /// Per-level accumulator for one core: the walls hosted on a level, plus the centroid,
        /// extent and second moments that CalculateCenterAndHeight and CalculateMomentOfInertias
        /// derive from them.
        /// </summary>
        private class WallLevelData
        {
            public Level Level;
            /// <summary>
            /// Sum of length × thickness over the walls that have a location curve, set by
            /// CalculateMomentOfInertias.
            /// </summary>
            public double BaseArea;
            /// <summary>
            /// Set by CalculateCenterAndHeight to the summed length × thickness weight of the
            /// level's walls.
            /// </summary>
            public double BaseLength ;
            /// <summary>
            /// Largest user height among the level's walls.
            /// </summary>
            public double MaxHeight;
            public XYZ Center;
            /// <summary>
            /// Local Z of the level's longest wall, used as the principal direction when the
            /// section has no distinct axes.
            /// </summary>
            public XYZ Normal;
            public double Ix;
            public double Iy;
            public double Ixy;
            /// <summary>
            /// Principal-axis angle in radians, turned a quarter turn whenever Ix and Iy are
            /// swapped so that Ix is the larger.
            /// </summary>
            public double phi;
            public List<StructuralWallExportable> WallExportables = new List<StructuralWallExportable>();
            /// <summary>
            /// Overwritten by each wall that is added, so it ends as the UniqueId of the level's
            /// last wall.
            /// </summary>
            public string Guid = string.Empty;
        }

        /// <summary>
        /// Works in two passes. The first sorts walls into core groups and single-wall candidates.
        /// The second builds one core element for each group that yields a valid vertical extent,
        /// then one element for each single-wall candidate. Non-wall exportables are ignored, and
        /// the result holds only design elements.
        /// </summary>
        public List<IExportable> CreateExportables(ICollection<IExportable> structural_exportables)
        {
            List<IExportable> exportables = new List<IExportable>();
            Dictionary<string, List<StructuralWallExportable>> coreWalls = new Dictionary<string, List<StructuralWallExportable>>();
            Dictionary<int, StructuralWallExportable> simpleDesignElements = new Dictionary<int, StructuralWallExportable>();

            foreach (IExportable exp in structural_exportables)
            {
                if (exp is StructuralWallExportable)
                {
                    StructuralWallExportable wxe = exp as StructuralWallExportable;

                    // Walls with a core assignment are gathered under that assignment string, and
                    // the same wall may also become its own design element below.
                    if (!string.IsNullOrEmpty(wxe.CoreWallAssignment))
                    {
                        List<StructuralWallExportable> corewall = coreWalls.GetOrCreate(wxe.CoreWallAssignment);
                        corewall.Add(wxe);
                    }

                    if (wxe.CreateDesignElement)
                    {
                        // Keyed by StructuralAreaId, so a later wall with the same id replaces an
                        // earlier one. These ids also reserve numbers that core elements must
                        // avoid.
                        simpleDesignElements[wxe.StructuralAreaId] = wxe;
                    }
                }
            }

            // The counter is incremented before each use, so the first core gets 101 unless that
            // id is taken.
            int designelement_id = 100;

            foreach (KeyValuePair<string, List<StructuralWallExportable>> item in coreWalls)
            {
                String title = item.Key;
                List<StructuralWallExportable> wallExportables = item.Value;

                // The walls of one core are bucketed by the level that hosts them.
                Dictionary<ElementId, WallLevelData> levelData = new Dictionary<ElementId, WallLevelData>();

                foreach (StructuralWallExportable wxe in wallExportables)
                {
                    Wall wall = wxe.Element as Wall;
                    Debug.rvt_assert(wall != null);
                    Level level = _document.GetElement(wall.LevelId) as Level;

                    if (level == null)
                    {
                        Debug.rvt_assert(false, "Level not found");
                        continue;
                    }

                    WallLevelData wdata = null;
                    if (!levelData.TryGetValue(level.Id, out wdata))
                    {
                        wdata = new WallLevelData();
                        levelData.Add(level.Id, wdata);
                    }
                    wdata.Level = level;
                    wdata.Guid = wall.UniqueId;

                    wdata.WallExportables.Add(wxe);
                }

                if (levelData.Count != 0)
                {
                    foreach (WallLevelData wldata in levelData.Values)
                    {
                        // The centre must be computed first, because the inertia pass measures
                        // offsets from Center and falls back to Normal.
                        CalculateCenterAndHeight(wldata);
                        CalculateMomentOfInertias(wldata);
                    }

                    // Levels are ordered by the height of their weighted centre, so bottom and top
                    // are the lowest and highest centres.
                    List<WallLevelData> wallLevels = levelData.Values.OrderBy((wi) => wi.Center.Z).ToList();

                    WallLevelData bottom = wallLevels.First();
                    WallLevelData top = wallLevels.Last();

                    if (bottom.WallExportables.Count == 0)
                    {
                        Debug.rvt_assert(false, "No Walls found at basement of core");
                        continue;
                    }

                    // The axis starts above the bottom centre and ends at the top level's centre
                    // height plus its tallest wall, both pulled in by the vertical tolerance. XE
                    // keeps XA's plan position, so the axis is vertical.
                    XYZ xa = bottom.Center + new XYZ(0.0, 0.0, _tolerance_vertical_offset);
                    XYZ xe = new XYZ(xa.X, xa.Y, top.Center.Z + top.MaxHeight - _tolerance_vertical_offset);

                    // A core whose axis is shorter than 0.01 is dropped and no id is consumed.
                    if (xe.Z - xa.Z < 0.01)
                    {
                        Debug.rvt_assert(false, "Height of wall < 0.01m");
                        continue;
                    }

                    designelement_id++;

                    // Skips ids already used as StructuralAreaId by a single-wall element. For
                    // example, with 101 and 102 taken, the core gets 103.
                    while (simpleDesignElements.ContainsKey(designelement_id)) { designelement_id++; }

                    DesignElementCoreExportable dwcxe = new DesignElementCoreExportable
                    {
                        DesignElementId = designelement_id,
                        BaseWallExportables = bottom.WallExportables,
                        Guid = Guid.NewGuid().ToString(),
                        DesignElementTitle = title,
                        XA = xa,
                        XE = xe,
                        LocalZ = new XYZ(1, 0, 0),
                        WallBaseLength = bottom.BaseLength,
                    };

                    // Every wall on every level contributes its area id, and each level adds its
                    // centre's relative height along the axis.
                    foreach (WallLevelData v in wallLevels)
                    {
                        foreach (StructuralWallExportable wxe in v.WallExportables)
                        {
                            dwcxe.StructuralAreaIds.Add(wxe.StructuralAreaId);
                        }

                        // Example: xa.Z = 2, xe.Z = 32 and a level centre at 17 give p = 0.5. The
                        // bottom centre, lying at or below xa, is clamped to 0.
                        double p = (v.Center.Z - xa.Z) / (xe.Z - xa.Z);
                        dwcxe.LevelPositions.Add(Math.Max(0.0, p));
                    }
                    // A closing 1.0 marks the axis end, so there is one more position than there
                    // are levels.
                    dwcxe.LevelPositions.Add(1.0);

                    // The core section comes from the bottom level's walls only, placed relative
                    // to the axis start.
                    dwcxe.SectionGeometryAtStart = DetermineSectionGeometry(bottom.WallExportables, dwcxe.XA, dwcxe.LocalZ, _experimentalModeEnabled == true);

                    exportables.Add(dwcxe);
                }
            }
            {
                designelement_id = Math.Max(designelement_id, 1000);

                // Single-wall elements use the wall's own StructuralAreaId as id and its UniqueId
                // as GUID.
                foreach (KeyValuePair<int, StructuralWallExportable> item in simpleDesignElements)
                {
                    StructuralWallExportable wxe = item.Value;

                    Wall wall = wxe.Element as Wall;
                    Level level = _document.GetElement(wall?.LevelId) as Level;

                    (XYZ, double, double) cah = GetCenterAndHeight(wxe);

                    // Also catches walls without a location curve, since GetCenterAndHeight then
                    // reports zero height.
                    if (cah.Item2 < 0.001)
                    {
                        Debug.rvt_assert(false, "Given Wall has no Height or Location Curve " + wxe.Element.Id.ToString());
                        continue;
                    }

                    string name = wxe.BrarerioName;
                    // The title falls back from the exportable's name to the wall's Mark parameter
                    // and then to "Wall <id>", e.g. "Wall 7" for area id 7.
                    if (string.IsNullOrEmpty(name))
                    {
                        Parameter p = wall.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                        name = p?.HasValue == true ? p.AsString() : string.Empty;

                        if (string.IsNullOrEmpty(name))
                        {
                            name = string.Format("Wall {0}", wxe.StructuralAreaId);
                        }
                    }

                    DesignElementWallExportable dwwxe = new DesignElementWallExportable
                    {
                        DesignElementId = wxe.StructuralAreaId,
                        WallExportable = wxe,
                        Guid = wxe.Element.UniqueId,
                        DesignElementTitle = name,
                        XA = cah.Item1,
                        XE = cah.Item1 + new XYZ(0, 0, cah.Item2),
                        LocalZ = XYZ.BasisZ.CrossProduct(wxe.LocalZ), 
                        WallBaseLength = cah.Item3,
                    };

                    dwwxe.StructuralAreaIds.Add(wxe.StructuralAreaId);
                    // A single wall spans the whole axis, so its positions are just 0 and 1.
                    dwwxe.LevelPositions.Add(0.0);
                    dwwxe.LevelPositions.Add(1.0);

                    // In experimental mode a section is built only for walls that request one;
                    // outside it, every single wall gets one.
                    if (wxe.DesignElementCreateSection || _experimentalModeEnabled == false)
                    {
                        dwwxe.SectionGeometryAtStart = DetermineSectionGeometry(new List<StructuralWallExportable>() { wxe } , dwwxe.XA, dwwxe.LocalZ, _experimentalModeEnabled == true);
                    }

                    exportables.Add(dwwxe);
                }
            }

            return exportables;
        }


        /// <summary>
        /// Returns three values: the midpoint of the location curve's end points lifted by the base
        /// offset, the user height, and the straight distance between the end points. For example,
        /// end points (0,0,0) and (10,0,0) with base offset 2 give ((5,0,2), height, 10). Without a
        /// location curve the result is (null, 0, 0), and a missing parameter counts as 0.
        /// </summary>
        private (XYZ, double , double ) GetCenterAndHeight(StructuralWallExportable wxe)
        {
            Wall wall = wxe.Element as Wall;
            LocationCurve lc = wall.Location as LocationCurve;
            if (lc == null) { return (null, 0, 0); }

            XYZ p0 = lc.Curve.GetEndPoint(0);
            XYZ p1 = lc.Curve.GetEndPoint(1);

            Parameter p = wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM);
            double height = p?.HasValue == true ? p.AsDouble() : 0;

            p = wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET);
            double offsetDelta = p?.HasValue == true ? p.AsDouble() : 0;

            XYZ c = (0.5 * (p0 + p1)) + (XYZ.BasisZ * offsetDelta);

            // For an arc this is the chord between the end points, not the arc length.
            return (c, height, (p1 - p0).GetLength());
        }


        /// <summary>
        /// Computes the level centre as the average of wall midpoints weighted by length ×
        /// thickness, with thickness passed through m2ft. With equal thickness, lengths 10 and 4 at
        /// X = 5 and X = 12 give X = (50 + 48) / 14 = 7.
        /// </summary>
        private void CalculateCenterAndHeight(WallLevelData wdata)
        {
            double[] c = new double[3];
            XYZ localZ = new XYZ(1, 0, 0);
            double area = 0.0;
            double height = 0.0;
            // Tracks the longest chord length seen so far, which decides the Normal.
            double height_max = 0.0;

            foreach (StructuralWallExportable wxe in wdata.WallExportables)
            {
                (XYZ, double, double) xhal = GetCenterAndHeight(wxe);

                // A zero height is flagged, but the wall still contributes to the centroid.
                if (xhal.Item2 == 0)
                {
                    Debug.rvt_assert(false, "Unable to determine geometry from wall with id " + wxe.Element.Id.ToString());
                }

                height = Math.Max(height, xhal.Item2);

                double thickness = Utils.Units.m2ft(wxe.Thickness);

                double w = xhal.Item3 * thickness;
                area += w;
                c[0] += xhal.Item1.X * w;
                c[1] += xhal.Item1.Y * w;
                c[2] += xhal.Item1.Z * w;

                if (xhal.Item3 > height_max)
                {
                    height_max = xhal.Item3;
                    localZ = wxe.LocalZ;
                }
            }

            wdata.MaxHeight = height;
            wdata.BaseLength = area;

            // If the total weight is zero, the division yields non-finite coordinates.
            wdata.Center = new XYZ(c[0] / area, c[1] / area, c[2] / area);
            wdata.Normal = localZ;
        }


        /// <summary>
        /// Builds the level's second moments about its centre from thin rectangular wall strips,
        /// then rotates them to principal axes. Each wall's strong moment Iw = t·L³/12 and weak
        /// moment Il = L·t³/12 are rotated by the wall's orientation and moved to the level centre
        /// with parallel-axis terms. Center must already be set by CalculateCenterAndHeight.
        /// </summary>
        private void CalculateMomentOfInertias(WallLevelData wdata)
        {
            double Iyy_s = 0;
            double Izz_s = 0;
            double Iyz_s = 0;
            double phi = 0;
            double area = 0;

            foreach (StructuralWallExportable wxe in wdata.WallExportables)
            {
                Wall wall = wxe.Element as Wall;
                LocationCurve lc = wall.Location as LocationCurve;
                // Walls without a location curve add neither area nor inertia.
                if (lc == null) { continue; }

                XYZ p0 = lc.Curve.GetEndPoint(0);
                XYZ p1 = lc.Curve.GetEndPoint(1);
                XYZ c = 0.5 * (p0 + p1);
                double length = (p1 - p0).GetLength();

                double thickness = Utils.Units.m2ft(wxe.Thickness);

                double wall_area = length * thickness;
                double Iw = thickness * Math.Pow(length, 3) / 12;
                double Il = length * Math.Pow(thickness, 3) / 12;
                // Example: LocalZ (1,0,0) gives phi = 0, so Iy_s = Iw and Iz_s = Il. LocalZ
                // (0,1,0) gives phi = −π/2 and cos 2phi = −1, so the two swap.
                phi = -Math.Atan2(wxe.LocalZ.Y, wxe.LocalZ.X);

                double Iy_s = 0.5 * (Iw + Il) + 0.5 * (Iw - Il) * Math.Cos(2 * phi);
                double Iz_s = 0.5 * (Iw + Il) - 0.5 * (Iw - Il) * Math.Cos(2 * phi);
                double Iyz = -0.5 * (Iw - Il) * Math.Sin(2 * phi);

                // Plan X and Y offsets from the level centre play the roles of local y and z.
                double delta_y = c.X - wdata.Center.X;
                double delta_z = c.Y - wdata.Center.Y;

                area += wall_area;
                Iyy_s += Iy_s + delta_z * delta_z * wall_area;
                Izz_s += Iz_s + delta_y * delta_y * wall_area;
                Iyz_s += Iyz - delta_y * delta_z * wall_area;
            }

            // The principal angle follows from tan 2φ = 2Iyz / (Iyy − Izz). When the diagonal
            // terms are equal but coupled, the angle is 45°. When the section has no distinct
            // axes, the level Normal's direction is used.
            if (Math.Abs(Iyy_s - Izz_s) > 0.001)
            {
                phi = Math.Atan(2 * Iyz_s / (Iyy_s - Izz_s)) / 2;
            }
            else if (Math.Abs(Iyz_s) > 0.001)
            {
                phi = Math.PI * 0.25;
            }
            else
            {
                phi = Math.Atan2(wdata.Normal.Y, wdata.Normal.X);
            }

            wdata.BaseArea = area;
            // Mohr rotation of the summed moments by the principal angle.
            wdata.Ix = 0.5 * (Iyy_s + Izz_s) + 0.5 * (Iyy_s - Izz_s) * Math.Cos(2 * phi) + Iyz_s * Math.Sin(2 * phi);
            wdata.Iy = 0.5 * (Iyy_s + Izz_s) - 0.5 * (Iyy_s - Izz_s) * Math.Cos(2 * phi) - Iyz_s * Math.Sin(2 * phi);
            wdata.Ixy = -0.5 * (Iyy_s - Izz_s) * Math.Sin(2 * phi) + Iyz_s * Math.Cos(2 * phi);
            wdata.phi = phi;

            // Keeps Ix ≥ Iy: for example, Ix = 2 and Iy = 5 become Ix = 5 and Iy = 2, with Ixy
            // negated and phi turned by π/2.
            if (wdata.Ix < wdata.Iy)
            {
                double t = wdata.Ix;
                wdata.Ix = wdata.Iy;
                wdata.Iy = t;
                wdata.Ixy = -wdata.Ixy;
                wdata.phi = wdata.phi + 0.5 * Math.PI;
            }
        }

        /// <summary>
        /// Node of the planar wall-axis graph in section coordinates. Edges holds the half-edges
        /// leaving the node and is sorted by angle before tracing.
        /// </summary>
        private class SegmentVertex
        {
            public UV Coord;
            public List<SegmentEdge> Edges = new List<SegmentEdge>();
        }

        /// <summary>
        /// Directed half-edge along one wall axis. Every wall produces one in each direction, and
        /// Offset is the distance from the axis to the boundary on the edge's right.
        /// </summary>
        private class SegmentEdge
        {
            public int Id;
            public SegmentVertex StartVertex;
            public SegmentVertex EndVertex;
            public UV StartTangent;
            public UV EndTangent;
            public Curve Curve;
            /// <summary>
            /// True for the half-edge that runs in the curve's own direction.
            /// </summary>
            public bool Orientation;
            /// <summary>
            /// Replaced by half the wall thickness for edges built in DetermineSectionGeometry.
            /// </summary>
            public double Offset = Utils.Units.m2ft(0.15);//150mm
            public SegmentEdge() { }
            /// <summary>
            /// Copies share vertex objects and the Curve. The split code then moves only the copy's
            /// start and the original's end.
            /// </summary>
            public SegmentEdge(SegmentEdge copy)
            {
                this.Id = copy.Id;
                this.StartVertex = copy.StartVertex;
                this.EndVertex = copy.EndVertex;
                this.StartTangent = copy.StartTangent;
                this.EndTangent = copy.EndTangent;
                this.Curve = copy.Curve;
                this.Orientation = copy.Orientation;
                this.Offset = copy.Offset;
            }

            public override string ToString()
            {
                return "E " + Id.ToString() + ": " + StartVertex.Coord.ToString() + " -> " + EndVertex.Coord.ToString();
            }
        }

        /// <summary>
        /// Orders half-edges by the atan2 angle of their EndTangent, ascending from −π to π, which
        /// is counterclockwise; GetNextEdgeCounterClockwise relies on this order.
        /// </summary>
        private class SegmentEdgeAngleComparer : IComparer<SegmentEdge>
        {
            public int Compare(SegmentEdge e0, SegmentEdge e1)
            {
                double a0 = Math.Atan2(e0.EndTangent.V, e0.EndTangent.U);
                double a1 = Math.Atan2(e1.EndTangent.V, e1.EndTangent.U);

                return a0.CompareTo(a1);
            }
        }

        /// <summary>
        /// Builds a cross-section in metres for the given walls in a horizontal plane through
        /// origin. Wall axes become half-edges, crossing axes are split where they cross, and loops
        /// are traced by always taking the next counterclockwise edge. Each loop step emits offset
        /// boundary points and reinforcement points flagged 1 (may start a line), 2 (may end one)
        /// or 3 (both). The loop with the largest signed area becomes the outer boundary and the
        /// rest become inner boundaries.
        /// </summary>
        private SectionGeometry DetermineSectionGeometry(List<StructuralWallExportable> wall_exportables, XYZ origin, XYZ localZ, bool experimentalMode)
        {
            List<SegmentVertex> vertices = new List<SegmentVertex>();
            List<SegmentEdge> edges = new List<SegmentEdge>();

            double max_length = 0.0;

            // 40 cm passed through cm2ft: the length of the end zone cut off each end of a line
            // reinforcement.
            double peripheral_reinf_diameter = Utils.Units.cm2ft(40);
            // Material is taken from the first wall; First throws on an empty list.
            int material_id = wall_exportables.First().BrarerioReinforcementMaterialId;

            double reinf_diameter = 0.012;
            double reinf_distance = 0.15;

            double line_reinf_diameter = 0.028;
            double line_reinf_distance = 0.15;
            double line_reinf_clearance = Utils.Units.cm2ft(5);

            // Frame with vertical global Z as local X and the element's local Z as local Z.
            // Mapping through its inverse gives coordinates whose Y and Z span the horizontal
            // section plane.
            Transform T_global_to_local = Transform.Identity;
            T_global_to_local.Origin = origin;
            T_global_to_local.BasisX = XYZ.BasisZ;
            T_global_to_local.BasisZ = localZ.Normalize();
            T_global_to_local.BasisY = T_global_to_local.BasisZ.CrossProduct(T_global_to_local.BasisX).Normalize();
            Transform T_local_to_global = T_global_to_local.Inverse;

            foreach (StructuralWallExportable wxe in wall_exportables)
            {
                LocationCurve lc = (wxe.Element as Wall)?.Location as LocationCurve;
                Curve curve = lc?.Curve;

                if (curve == null) { continue; }

                // Normalized parameters 0 and 1 give the curve's start and end, with BasisX
                // holding the first derivative, the tangent.
                Transform deriv0 = curve.ComputeDerivatives(0, true);
                Transform deriv1 = curve.ComputeDerivatives(1, true);

                max_length = Math.Max(curve.Length, max_length);

                deriv0 = T_local_to_global.Multiply(deriv0);
                deriv1 = T_local_to_global.Multiply(deriv1);

                UV p0 = new UV(deriv0.Origin.Y, deriv0.Origin.Z);
                UV p1 = new UV(deriv1.Origin.Y, deriv1.Origin.Z);

                // An end point within 0.01 of an existing vertex reuses that vertex, so walls
                // meeting at a joint share one node.
                SegmentVertex v0 = vertices.Find((p) => p.Coord.DistanceTo(p0) < 0.01);

                if (v0 == null)
                {
                    v0 = new SegmentVertex() { Coord = p0 };
                    vertices.Add(v0);
                }

                SegmentVertex v1 = vertices.Find((p) => p.Coord.DistanceTo(p1) < 0.01);

                if (v1 == null)
                {
                    v1 = new SegmentVertex() { Coord = p1 };
                    vertices.Add(v1);
                }

                // The forward half-edge leaves v0, and the reverse one leaves v1 with negated,
                // swapped tangents. Each is registered only at its start vertex.
                SegmentEdge e0 = new SegmentEdge()
                {
                    Id = edges.Count + 1,
                    StartVertex = v0,
                    EndVertex = v1,
                    StartTangent = new UV(deriv0.BasisX.Y, deriv0.BasisX.Z).Normalize(),
                    EndTangent = new UV(deriv1.BasisX.Y, deriv1.BasisX.Z).Normalize(),
                    Curve = curve,
                    Orientation = true,
                    Offset = Utils.Units.m2ft(wxe.Thickness) * 0.5,
                };

                SegmentEdge e1 = new SegmentEdge()
                {
                    Id = edges.Count + 2,
                    StartVertex = v1,
                    EndVertex = v0,
                    StartTangent = new UV(-deriv1.BasisX.Y, -deriv1.BasisX.Z).Normalize(),
                    EndTangent = new UV(-deriv0.BasisX.Y, -deriv0.BasisX.Z).Normalize(),
                    Curve = curve,
                    Orientation = false,
                    Offset = Utils.Units.m2ft(wxe.Thickness) * 0.5,
                };

                edges.Add(e0);
                edges.Add(e1);

                v0.Edges.Add(e0);
                v1.Edges.Add(e1);
            }

            /* Find intersections */
            for (int e0i = 0; e0i < edges.Count; e0i++)
            {
                SegmentEdge e0 = edges[e0i];

                // The bound re-reads edges.Count, so pieces appended by splits are also tested
                // against later edges.
                for (int e1i = e0i + 1; e1i < edges.Count; e1i++)
                {
                    SegmentEdge e1 = edges[e1i];

                    (UV, double, double, bool) iRes = GeometryHelper.intersect(e0.StartVertex.Coord, e0.EndVertex.Coord, e1.StartVertex.Coord, e1.EndVertex.Coord);

                    // A split happens only when the fourth result of intersect is false and the
                    // crossing lies inside an edge, more than 2% from either end.
                    if (!iRes.Item4)
                    {
                        if (iRes.Item2 > 0.02 && iRes.Item2 < 0.98)
                        {
                            SegmentVertex v0 = vertices.Find((p) => p.Coord.DistanceTo(iRes.Item1) < 0.01);

                            if (v0 == null)
                            {
                                v0 = new SegmentVertex() { Coord = iRes.Item1 };
                                vertices.Add(v0);
                            }

                            // The copy runs from the crossing to the old end, while the original
                            // is cut to end at the crossing. Only the copy joins the crossing
                            // vertex's outgoing list.
                            SegmentEdge e0_new = new SegmentEdge(e0) { Id = edges.Count + 1, StartVertex = v0 };
                            e0.EndVertex = v0;
                            edges.Add(e0_new);
                            v0.Edges.Add(e0_new);
                        }

                        if (iRes.Item3 > 0.02 && iRes.Item3 < 0.98)
                        {
                            SegmentVertex v0 = vertices.Find((p) => p.Coord.DistanceTo(iRes.Item1) < 0.01);

                            if (v0 == null)
                            {
                                v0 = new SegmentVertex() { Coord = iRes.Item1 };
                                vertices.Add(v0);
                            }

                            SegmentEdge e1_new = new SegmentEdge(e1) { Id = edges.Count + 1, StartVertex = v0 };
                            e1.EndVertex = v0;
                            edges.Add(e1_new);
                            v0.Edges.Add(e1_new);
                        }
                    }
                }
            }

            /* Sort vertex edges counter clockwise */
            foreach (SegmentVertex v in vertices)
            {
                v.Edges.Sort(new SegmentEdgeAngleComparer());
            }

            List<List<UV>> outline_ndfs = new List<List<UV>>();
            List<UV> current_ndfs = new List<UV>();

            // Each entry holds the inset reinforcement point, the axis vertex it belongs to, and
            // its start/end flags.
            List<(UV, UV, int)> peripheral_reinf = new List<(UV, UV, int)>();
            // Index of the first reinforcement entry of the loop being traced.
            int last_wall_bottom = 0;

            // Tracing starts at the first edge; e_next remembers each loop's starting edge.
            SegmentEdge e_next = edges.First();
            SegmentEdge e_this = e_next;

            while (edges.Count > 0)
            {
                // Visited edges are removed so that tracing ends once every edge has been removed.
                edges.Remove(e_this);

                SegmentEdge e_next_ccw = GetNextEdgeCounterClockwise(e_this);
                // Angle from the incoming direction to the outgoing one. The three cases below
                // handle a straight continuation, a reversal at a free wall end, and a real
                // corner.
                double angle = e_this.EndTangent.AngleTo(e_next_ccw.StartTangent);

                // Straight through: one boundary point is placed on the right side, offset by half
                // the thickness. For example, tangent (1,0) gives normal (0,−1).
                if (angle < _angle_eps || angle > 2.0 * Math.PI - _angle_eps)
                {
                    UV end = e_this.EndVertex.Coord;
                    UV normal = new UV(e_this.EndTangent.V, -e_this.EndTangent.U);

                    current_ndfs.Add(end + normal * e_this.Offset);
                    peripheral_reinf.Add((end + normal * (e_this.Offset - line_reinf_clearance), end, 3));

                }
                else if (angle < Math.PI + _angle_eps && angle > Math.PI - _angle_knk)
                {
                    // A turn within 15° of a full reversal means a free wall end, so two boundary
                    // points cap it. The reinforcement gets an end point (2) on the arriving side
                    // and a start point (1) on the leaving side, both pulled in by the clearance.
                    UV middle = e_this.EndVertex.Coord;
                    UV start = e_next_ccw.StartVertex.Coord;
                    UV normal_out = new UV(e_this.EndTangent.V, -e_this.EndTangent.U);
                    UV normal_in = new UV(e_next_ccw.StartTangent.V, -e_next_ccw.StartTangent.U);

                    current_ndfs.Add(middle + normal_out * e_this.Offset);
                    current_ndfs.Add(start + normal_in * e_next_ccw.Offset);

                    peripheral_reinf.Add((middle - e_this.EndTangent * line_reinf_clearance + normal_out * (e_this.Offset - line_reinf_clearance), middle, 2));
                    peripheral_reinf.Add((start + e_next_ccw.StartTangent * line_reinf_clearance + normal_in * (e_next_ccw.Offset - line_reinf_clearance), start, 1));
                }
                else
                {
                    // A true corner: the two offset boundary lines are intersected to get the
                    // corner point, and intersected again after each is moved in by the clearance
                    // to get the reinforcement corner.
                    UV normal_out = new UV(e_this.EndTangent.V, -e_this.EndTangent.U);
                    UV normal_in = new UV(e_next_ccw.StartTangent.V, -e_next_ccw.StartTangent.U);
                    UV end_out = e_this.EndVertex.Coord + normal_out * e_this.Offset;
                    UV end_in = e_next_ccw.StartVertex.Coord + normal_in * e_next_ccw.Offset;

                    (UV, double, double, bool) pt = GeometryHelper.intersect(end_out, end_out + e_this.EndTangent, end_in, end_in + e_next_ccw.StartTangent);

                    if (pt.Item1 != null)
                    {
                        current_ndfs.Add(pt.Item1);
                        end_out -= normal_out * line_reinf_clearance;
                        end_in -= normal_in * line_reinf_clearance;

                        pt = GeometryHelper.intersect(end_out, end_out + e_this.EndTangent, end_in, end_in + e_next_ccw.StartTangent);
                        peripheral_reinf.Add((pt.Item1, e_this.EndVertex.Coord, 3));
                    }
                    else
                    {
                        // When no intersection point comes back, the midpoint of the two offset
                        // ends is used.
                        current_ndfs.Add(0.5 * (end_out + end_in));
                    }
                }

                e_this = e_next_ccw;

                // Back at the loop's starting edge, so the loop is complete.
                if (e_this == e_next)
                {
                    outline_ndfs.Add(current_ndfs);
                    current_ndfs = new List<UV>();

                    // When a loop begins at an entry that may end a line (flagged 2 or 3), that
                    // entry keeps only its start flag and an end (2) is appended. This lets the
                    // loop's final reinforcement segment close back onto its first point.
                    if (peripheral_reinf.Count > last_wall_bottom)
                    {
                        var a = peripheral_reinf[last_wall_bottom];
                        if ((a.Item3 & 2) == 2)
                        {
                            peripheral_reinf[last_wall_bottom] = (a.Item1, a.Item2, a.Item3 & 1);
                            peripheral_reinf.Add((a.Item1, a.Item2, 2));
                            last_wall_bottom = peripheral_reinf.Count;
                        }
                    }
        
                    // Remaining edges belong to another loop, which starts at the first of them.
                    if (edges.Count > 0)
                    {
                        e_next = e_this = edges[0];
                    }
                }
            }

            // Keeps a loop left open when the edges ran out.
            if (current_ndfs.Count > 0)
            {
                outline_ndfs.Add(current_ndfs);
            }

            double[] outline_weights = new double[outline_ndfs.Count];

            for (int i = 0; i < outline_ndfs.Count; i++)
            {
                outline_weights[i] = 0.0;
                UV p0 = outline_ndfs[i].Last();
                foreach (UV p1 in outline_ndfs[i])
                {
                    // Shoelace sum giving the signed area, positive for counterclockwise loops.
                    // For example, the square (0,0), (1,0), (1,1), (0,1) gives 1.
                    outline_weights[i] += 0.5 * (p0.U - p1.U) * (p0.V + p1.V);
                    p0 = p1;
                }
            }

            // The loop with the greatest signed area is taken as the outer boundary.
            int chosen_outline_id = 0;
            double chosen_outline_area = -1E20;

            for (int i = 0; i < outline_ndfs.Count; i++)
            {
                if (outline_weights[i] > chosen_outline_area)
                {
                    chosen_outline_id = i;
                    chosen_outline_area = outline_weights[i];
                }
            }

            SectionGeometry sg = new SectionGeometry();

            /* OuterBoundary */

            sg.OuterBoundary = outline_ndfs[chosen_outline_id].Select((p) => new CrossSectionPolygonPoint(Utils.Units.ft2m(p.U),
                Utils.Units.ft2m(p.V), 0.0)).ToList();

            /* InnerBoundaries */

            if (outline_ndfs.Count > 0)
            {
                // Every other loop becomes an inner boundary, converted with ft2m.
                sg.InnerBoundaries = new List<List<CrossSectionPolygonPoint>>();

                for (int i = 0; i < outline_ndfs.Count; i++)
                {
                    if (i != chosen_outline_id)
                    {
                        sg.InnerBoundaries.Add(outline_ndfs[i].Select((p) => new CrossSectionPolygonPoint(Utils.Units.ft2m(p.U),
                            Utils.Units.ft2m(p.V), 0.0)).ToList());

                    }
                }
            }

            // Bar area per unit length is taken as πd²/4 divided by the spacing. For example,
            // π × 0.012² × 0.25 / 0.15 = 0.000754.
            double area = 0.25 * Math.PI * reinf_diameter * reinf_diameter / reinf_distance;

            if (experimentalMode)
            {
                if (peripheral_reinf.Count > 0)
                {
                    sg.LineReinforcements = new List<CrossSectionLineReinforcement>();

                    // A line reinforcement is made between consecutive entries where the first may
                    // start a line and the second may end one.
                    for (int i = 1; i < peripheral_reinf.Count; i++)
                    {
                        var p0 = peripheral_reinf[i - 1];
                        var p1 = peripheral_reinf[i];

                        if ((p0.Item3 & 1) == 1 && (p1.Item3 & 2) == 2)
                        {
                            /* Adjust endpoints if too close before line reinforcement creation */

                            var YA = p0.Item1;
                            var YE = p1.Item1;

                            var YA_new = YA;
                            var YE_new = YE;

                            CrossSectionReinforcementLayout.DistributionTypeEnum distTypeE = 0;
                            
                            if (peripheral_reinf_diameter > 0)
                            {
                                // The two axis vertices are projected onto the line and each is
                                // moved 40 cm inward along it to mark the end zones.
                                var L = YE-YA;

                                if (L.GetLength() > 0.001)
                                {
                                    L = L * (1.0 / L.GetLength());

                                    var delta1 = L * peripheral_reinf_diameter;

                                    YA_new = GeometryHelper.projectOntoLine(p0.Item2, YA, YE);
                                    YA_new += delta1;

                                    YE_new = GeometryHelper.projectOntoLine(p1.Item2, YA, YE);
                                    YE_new -= delta1;
                                }
                            }

                            // An end counts as reinforced only if no earlier line already has a
                            // reinforced end within 0.01 of it, so a shared corner is reinforced
                            // once.
                            if (!CheckForExistingPoint(Utils.Units.pt2m(p0.Item1), sg.LineReinforcements, 0.01))
                            {
                                distTypeE |= CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedFromStart;
                            }

                            if (!CheckForExistingPoint(Utils.Units.pt2m(p1.Item1), sg.LineReinforcements, 0.01))
                            {
                                distTypeE |= CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedToEnd;
                            }

                            CrossSectionReinforcementLayout.DistributionTypeEnum distTypeE_Base = distTypeE;

                            // An end zone longer than the bar spacing gets its own layer-2 line
                            // with the heavier bars. The main line then starts after the zone and
                            // drops its reinforced-from-start flag.
                            if ((YA_new - YA).GetLength() > line_reinf_distance)
                            {
                                sg.LineReinforcements.Add(new CrossSectionLineReinforcement
                                {
                                    LayerId = 2,
                                    MaterialId = material_id,
                                    DistributionType = distTypeE | CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedToEnd,
                                    TorsionalContribution = CrossSectionReinforcementLayout.TorsionalContributionType.TaucxSeperate,
                                    BarDiameter = line_reinf_diameter,
                                    BarDistance = line_reinf_distance,
                                    YA = Utils.Units.ft2m(YA.U),
                                    ZA = Utils.Units.ft2m(YA.V),
                                    YE = Utils.Units.ft2m(YA_new.U),
                                    ZE = Utils.Units.ft2m(YA_new.V)
                                });

                                YA = YA_new;
                                distTypeE_Base = distTypeE_Base & (~CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedFromStart);
                            }

                            // The end zone is handled the same way and takes over the
                            // reinforced-to-end flag.
                            if ((YE_new - YE).GetLength() > line_reinf_distance)
                            {
                                sg.LineReinforcements.Add(new CrossSectionLineReinforcement
                                {
                                    LayerId = 2,
                                    MaterialId = material_id,
                                    DistributionType = distTypeE | CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedFromStart,
                                    TorsionalContribution = CrossSectionReinforcementLayout.TorsionalContributionType.TaucxSeperate,
                                    BarDiameter = line_reinf_diameter,
                                    BarDistance = line_reinf_distance,
                                    YA = Utils.Units.ft2m(YE_new.U),
                                    ZA = Utils.Units.ft2m(YE_new.V),
                                    YE = Utils.Units.ft2m(YE.U),
                                    ZE = Utils.Units.ft2m(YE.V)
                                });

                                YE = YE_new;
                                distTypeE_Base = distTypeE_Base & (~CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedToEnd);
                            }

                            // Layer 0 covers the remaining middle part with the distributed area
                            // per length.
                            sg.LineReinforcements.Add(new CrossSectionLineReinforcement
                            {
                                LayerId = 0,
                                MaterialId = material_id,
                                DistributionType = distTypeE_Base,
                                TorsionalContribution = CrossSectionReinforcementLayout.TorsionalContributionType.TaucxSeperate,
                                As = area,
                                AsMax = 0.0,
                                BarDiameter = reinf_diameter,
                                BarDistance = reinf_distance,
                                YA = Utils.Units.ft2m(YA.U),
                                ZA = Utils.Units.ft2m(YA.V),
                                YE = Utils.Units.ft2m(YE.U),
                                ZE = Utils.Units.ft2m(YE.V)
                            });
                        }
                    }
                }
            }
            else
            {
                // Outside experimental mode, two peripheral layers follow the boundaries: a
                // template layer with the distributed area, and an actually reinforced layer with
                // a fixed area and the heavier bar spaced at the longest wall curve length.
                sg.PeripheralReinforcements = new List<CrossSectionPeriphericReinforcement>();

                CrossSectionPeriphericReinforcement pr0 = new CrossSectionPeriphericReinforcement
                {
                    LayerId = 0,
                    MaterialId = material_id,
                    DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.TemplateReinforceAllPoints,
                    TorsionalContribution = CrossSectionReinforcementLayout.TorsionalContributionType.TaucxSeperate,
                    Cover = 0.05,
                    As = area,
                    AsMax = area,
                    BarDiameter = reinf_diameter,
                    BarDistance = reinf_distance
                };

                sg.PeripheralReinforcements.Add(pr0);

                CrossSectionPeriphericReinforcement pr1 = new CrossSectionPeriphericReinforcement
                {
                    LayerId = 1,
                    MaterialId = material_id,
                    DistributionType = CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedAllPoints,
                    TorsionalContribution = CrossSectionReinforcementLayout.TorsionalContributionType.TaucxSeperate,
                    Cover = 0.05,
                    AsIsGivenAs = CrossSectionReinforcementLayout.ReinforcementMeasureType.ReinforcementArea,
                    As = 0.000314,
                    AsMax = 0.0,
                    BarDiameter = line_reinf_diameter,
                    BarDistance = max_length
                };

                sg.PeripheralReinforcements.Add(pr1);
            }

            return sg;
        }

        /// <summary>
        /// Returns true when pt lies within tolerance of the start of a line flagged FromStart or
        /// the end of a line flagged ToEnd. Squared distances avoid a root, and an empty list gives
        /// false. Both pt and the stored coordinates are compared as given, so they must be in the
        /// same units.
        /// </summary>
        private bool CheckForExistingPoint(UV pt, List<CrossSectionLineReinforcement> line_reinforcements, double tolerance)
        {
            foreach (CrossSectionLineReinforcement p in line_reinforcements)
            {
                if ((p.DistributionType & CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedFromStart) == CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedFromStart)
                {
                    double dx = p.YA - pt.U;
                    double dy = p.ZA - pt.V;

                    if (dx * dx + dy * dy < tolerance * tolerance)
                    {
                        return true;
                    }
                }

                if ((p.DistributionType & CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedToEnd) == CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedToEnd)
                {
                    double dx = p.YE - pt.U;
                    double dy = p.ZE - pt.V;

                    if (dx * dx + dy * dy < tolerance * tolerance)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// At the edge's end vertex, finds the outgoing twin pointing back along the arrival
        /// direction, then returns the next edge in sorted order, wrapping to the first. For
        /// example, outgoing angles −90°, 0° and 90° with the twin at 0° give the 90° edge. At a
        /// dead end the twin itself comes back, and with no twin the result is null.
        /// </summary>
        private SegmentEdge GetNextEdgeCounterClockwise(SegmentEdge e0)
        {
            List<SegmentEdge> edges = e0.EndVertex.Edges;

            for (int i = 0; i < edges.Count; i++)
            {
                if ((e0.EndTangent + edges[i].StartTangent).GetLength() < 1e-8)
                {
                    if (i >= edges.Count - 1)
                    {
                        return edges.First();
                    }

                    return edges[++i];
                }
            }

            return null;
        }

        /// <summary>
        /// Tolerance in radians for treating two directions as straight through.
        /// </summary>
        private double _angle_eps = 0.0001;
        /// <summary>
        /// 15° in radians, about 0.2618: how far short of a full reversal a turn can be and still
        /// count as a free wall end.
        /// </summary>
        private double _angle_knk = 15.0 * 2 * Math.PI / 360.0;
    }
}
