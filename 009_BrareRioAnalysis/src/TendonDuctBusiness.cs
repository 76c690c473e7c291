/*
 * Marks Revit model curves as tendon ducts by giving them a dedicated line style, and derives
 * stations where each duct crosses station lines, which are model curves in a second style that
 * this code creates from grids. All crossing tests run on ground-view copies of the curves
 * flattened to Z = 0, and positions along a duct are parameter distances from its start passed
 * through FeetToMeter. ConvertModelineToDuct restyles selected curves inside a transaction and
 * stores each duct's sorted stations through PropertyManager, creating grid-based station lines
 * first when none exist near the selection. The GetCurrentTendonDuctStations overloads recompute
 * stations from the model and add start and end markers. CheckPrestressingSystemInCdb makes sure
 * the cdb holds at least one prestressing system, offering to create one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using BrareRio.DB;

using Autodesk.Revit.DB;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Properties;
using BrareRio.ExtensionMethods;
using BrareRio.RevitExtensions;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace BrareRio.Analysis 
{
    public static class TendonDuctBusiness
    {
        /// <summary>
        /// The style name is also the identity test: ModelCurveIsTendonDuct compares a curve's line
        /// style name with this value, so curves styled under any other name are not recognised as
        /// ducts.
        /// </summary>
        public static string TendonDuctCurveStyleName { get; } = "ELBENOR_TendonProjection";
        public static string TendonDuctStationCurveStyleName { get; } = "ELBENOR_TendonDuctStation";

        /// <summary>
        /// Orders (id, location) pairs by location, treating locations less than 0.001 apart as
        /// equal; for example 2.0004 and 2.0 compare as 0, while 2.002 sorts after 2.0. Both
        /// GetCurrentTendonDuctStations overloads sort their station lists with it.
        /// </summary>
        public static Comparison<(int, double)> TendonDuctStationLocationComparison = new Comparison<(int, double)>((a, b) =>
        {
            return Math.Abs(a.Item2 - b.Item2) < 0.001 ? 0 : (a.Item2 > b.Item2 ? 1 : -1);
        });

        /// <summary>
        /// Same ordering and 0.001 tolerance as above, applied to ESTendonDuctStation.Location;
        /// ConvertModelineToDuct sorts the stations it stores with it. List.Sort is not stable, so
        /// stations treated as equal may come out in either order.
        /// </summary>
        public static Comparison<ESTendonDuctStation> ESTendonDuctStationLocationComparison = new Comparison<ESTendonDuctStation>((a, b) =>
        {
            return Math.Abs(a.Location - b.Location) < 0.001 ? 0 : (a.Location > b.Location ? 1 : -1);
        });

        /// <summary>
        /// Gets the ModelLine style for tendon ducts. If it doesn't exist it will be created.
        /// The same applies for "tendon duct" station model lines.
        /// </summary>
        public static GraphicsStyle GetTendonDuctCurveStyle(Document doc)
        {
            // Looks the line category up by name, passing a fixed color and the value 6 to
            // CategoryHelper; when no category comes back the method returns null, and
            // ConvertModelineToDuct and the station readers then give up.
            var cat = CategoryHelper.GetLineCategory(TendonDuctCurveStyleName, new Color(254, 0, 254), 6, doc);
            return cat?.GetGraphicsStyle(GraphicsStyleType.Projection);
        }

        /// <summary>
        /// Gets the ModelLine style for tendon duct stations. If it doesn't exist it will be created.
        /// </summary>
        public static GraphicsStyle GetTendonDuctStationCurveStyle(Document doc)
        {
            // Same lookup as the duct style with its own name and color; a null category yields
            // null.
            var cat = CategoryHelper.GetLineCategory(TendonDuctStationCurveStyleName, new Color(255, 128, 0), 6, doc);
            return cat?.GetGraphicsStyle(GraphicsStyleType.Projection);
        }

        /// <summary>
        /// Tests whether a model curve in the model is tendon duct.
        /// </summary>
        public static bool ModelCurveIsTendonDuct(ModelCurve modelcurve)
        {
            // A null curve or a curve without a line style counts as not a duct; the check
            // compares style names only, not element ids.
            if (modelcurve == null) return false;
            return modelcurve.LineStyle?.Name == TendonDuctCurveStyleName;
        }

        /// <summary>
        /// Tests whether a model curve in the model is tendon duct station.
        /// </summary>
        public static bool ModelCurveIsTendonDuctStation(ModelCurve modelcurve)
        {
            if (modelcurve == null) return false;
            return modelcurve.LineStyle?.Name == TendonDuctStationCurveStyleName;
        }

        /// <summary>
        /// Reads the prestressing systems from cdb and returns an enumerable IDs and designations of the registered systems.
        /// </summary>
        /// <param name="cdb_index"></param>
        public static IEnumerable<(int Id, string Desc)> GetPrestressingSystemsFromCDB(int cdb_index)
        {
            // Results go into a local list so that a failure part way through can be discarded as
            // a whole.
            var prestressing_systems = new List<(int Id, string Desc)>();
            try
            {
                // The reader is disposed even when ReadSystems throws, before the catch block
                // runs.
                using (var prestressSystemReader = new PrestressingSystemReader(cdb_index))
                {
                    prestressSystemReader.ReadSystems().ForEach(s => prestressing_systems.Add((s.Id, s.Designation)));
                }
            }
            catch (Exception exc)
            {
                Debug.rvt_assert(false, "Exception was thrown when reading presstressing systems from cdb:\n" + exc.Message);
                // Clearing after the assertion means callers get an empty sequence on failure,
                // which looks the same as a cdb holding no systems; CheckPrestressingSystemInCdb
                // then treats it as missing and offers to create one.
                prestressing_systems.Clear();
            }
            return prestressing_systems;
        }

        /// <summary>
        /// Checks whether prestressing systems in cdb are available, pops up a message to define a new one and returns false, if one is missing.
        /// </summary>
        public static bool CheckPrestressingSystemInCdb(Document doc)
        {
            // The work database is read only when the active sdb check succeeds; a failed check, a
            // missing BrarerioDB instance or a missing work all leave cdb_name null.
            var cdb_name = CDBaseIntegration.CheckAndUpdateActiveSdb(doc, false) ? BrarerioDB.Instance(doc)?.Work : null;
            if (cdb_name == null)
            {
                // Without a work database nothing can be checked, so the user is shown an error
                // and the caller gets false.
                MessageBox.error((string)LocalResources.Instance.GetString("FEAX_WARNING_MISSING_SYSTEM_ORDER_ANALYSE"));
                return false;
            }

            // The user is asked to define a system only when none exists. If the user declines,
            // the method returns false.
            if (GetPrestressingSystemsFromCDB(cdb_name.Index).Count() == 0)
            {
                if (!MessageBox.question("STR_TENDON", "MSG_MISSING_DEF_PRESTRESSING_SYSTEM")) return false;
                {
                    // export in advance
                    var exportResult = ExportInitializer.InitCDBSystemData(cdb_name);
                    // Any export result other than true stops here with false, before the native
                    // dialog opens.
                    if (exportResult != true) return false;
                }

                // The native dialog is parented to the Revit main window; if it returns false
                // nothing is flushed and the log is not touched.
                var handle = BrareRio.Application.Instance.RevitUIApplication.MainWindowHandle;
                if (!NativePrestressSystemDialogs.CreateNewPrestressSystem(handle, cdb_name.Index)) return false;

                // Flush cdb for edit
                cdb_name.flush();

                // update cdb-log
                var log = StorableDataHelper<WorkModificationLog>.Read(doc, WorkModificationLog.SingleItemName);
                // A document without a stored log gets a new WorkModificationLog before the count
                // is bumped.
                if (log == null) log = new WorkModificationLog();
                // The modulo keeps the increment from overflowing: a count of Int32.MaxValue - 1
                // becomes Int32.MaxValue, and a count of Int32.MaxValue becomes 0 + 1 = 1. The log
                // is then written back to the document.
                log.ModifcationCount = ((log.ModifcationCount % Int32.MaxValue) + 1);
                StorableDataHelper<WorkModificationLog>.Write(doc, log);
            }
            // Also reached when systems already existed, without any prompt.
            return true;
        }

        /// <summary>
        /// Converts tendon duct model lines to the correct linestyle and creates tendon station model lines at grid-points. Returns the success.
        /// </summary>
        public static bool ConvertModelineToDuct(Document doc, IEnumerable<ModelCurve> modelCurves, RvtUIMessage notification = null)
        {
            // Null input throws, while an empty sequence returns false; the sequence is enumerated
            // several times, so a lazily built one is evaluated more than once.
            if (modelCurves == null) throw new ArgumentNullException(nameof(modelCurves));

            if (modelCurves.Count() == 0)
                return false;

            // Both styles are needed: the duct style to restyle curves and to skip those already
            // converted, the station style to find and create station lines.
            var ductLinestyle = GetTendonDuctCurveStyle(doc);
            var ductStationLinestyle = GetTendonDuctStationCurveStyle(doc);
            if (ductLinestyle == null || ductStationLinestyle == null)
                return false;

            // Filter out any lines that already are tendon ducts
            var curves = modelCurves.Where(m => m.LineStyle.Id != ductLinestyle.Id).ToList();
            // Returns false when every given curve already has the duct style, so converting the
            // same curves again changes nothing.
            if (curves.Count == 0)
                return false;


            var projectOntoFloors = false;

            // The filter box is the union of the selected curves' bounding boxes grown through
            // Extend(1.0); both collectors below use it.
            var outline = GetOutline(curves).Extend(1.0);
            var bbFilter = new BoundingBoxIntersectsFilter(outline);
            // Floors in the box supply the crop box used when station lines have to be created
            // from grids.
            var floors = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(Floor))
                .WherePasses(bbFilter)
                .ToElements();
            // Station lines are any curve elements in the box whose line style is the station
            // style; they are the crossing candidates for every duct in this call.
            var allExistingStationLines = new FilteredElementCollector(doc)
                .OfClass(typeof(CurveElement))
                .WherePasses(bbFilter)
                .ToElements()
                .Cast<CurveElement>()
                .Where(l => l.LineStyle.Id == ductStationLinestyle.Id)
                .ToList();
            // Item3 counts how many of the new ducts each station line crosses. Station lines made
            // from the grids that no duct crosses are deleted afterwards.
            var stationInfos = allExistingStationLines
                .Select(c => (c.Id.IntegerValue, CreateGroundViewCurve(c.GeometryCurve), 0))
                .ToArray();

            // Each entry pairs the original model curve with its computed properties and the curve
            // geometry the crossings were measured on.
            var newDuctsWithStationLocations = new List<(ModelCurve ModelCurve, ESTendonDuctProperties Properties, Curve NewCurve)>();
            foreach (var c in curves)
            {
                var curve = c.GeometryCurve;

                // projection of tendon ducts on floors works atm only in 3D views
                // maybe its also possible to not use the floors's mesh, but the solid
                // with a ray-cast method (the view specific mesh gives false values)
                if (projectOntoFloors && floors != null)
                {
                    Curve intersection = null;
                    foreach (var f in floors)
                    {
                        intersection = IntersectWithFloor(doc, curve, f as Floor);
                        if (null != intersection)
                        {
                            curve = intersection;
                            break;
                        }
                    }
                }

                // Crossings are computed in plan, so a duct and a station line that cross in the
                // XY plane count even at different heights. A duct whose flattened curve cannot be
                // made is skipped, and the other ducts still convert.
                var groundViewCurve = CreateGroundViewCurve(curve);
                if (null == groundViewCurve)
                {
                    Debug.rvt_assert(false, "Failed to create Tendon Duct in ground view!");
                    continue;
                }

                // When no station lines exist, they are created from grids once, cropped to the
                // floors' combined box. This uses floors.First() and so runs only when at least
                // one floor lies in the filter box.
                if (stationInfos.Count() == 0 && floors.Count > 0)
                {
                    var opt = new Options { DetailLevel = ViewDetailLevel.Medium };
                    // Starts from the first floor's medium-detail bounding box and merges each
                    // further floor's box into it.
                    var bbox = floors.First().get_Geometry(opt).GetBoundingBox();
                    foreach (var f in floors.Skip(1))
                    {
                        bbox.Merge(f.get_Geometry(opt).GetBoundingBox());
                    }
                    var bboxOutline = new Outline(bbox.Min, bbox.Max);
                    // Grown through Extend(3.0), the combined floor box becomes the solid that
                    // crops each new grid line, while the selection outline decides which grids
                    // are used.
                    var testSolid = bboxOutline.Extend(3.0).ToSolid();
                    stationInfos = CreateModelLinesFromGrid(doc, outline, testSolid).ToArray();
                }
                var props = new ESTendonDuctProperties();
                // Every station line is tested against this duct; only an Overlap result counts,
                // and the first intersection point gives the station's location.
                for (int i = 0, c_i = stationInfos.Count(); i < c_i; ++i)
                {
                    IntersectionResultArray resultArray;
                    if (null != stationInfos[i].Item2 &&
                        groundViewCurve.Intersect(stationInfos[i].Item2, out resultArray) == SetComparisonResult.Overlap)
                    {
                        // The station takes its edge distance from DistanceTop of the freshly
                        // constructed ESTendonDuctProperties.
                        props.Stations.Add(new ESTendonDuctStation
                        {
                            MarkingElementId = stationInfos[i].Item1,
                            Location = GetLocationFromCurveIntersection(groundViewCurve, resultArray),
                            AxisEdgeDistance = props.DistanceTop
                        });
                        // Incrementing Item3 in place works because array elements are variables;
                        // through a List indexer the tuple would be a copy and the count would be
                        // lost.
                        stationInfos[i].Item3++;
                    }
                }
                // Stations are stored in order of their distance from the duct start.
                props.Stations.Sort(ESTendonDuctStationLocationComparison);
                newDuctsWithStationLocations.Add((c, props, curve));
            }

            // This runs even when some ducts failed. When the station lines were made from the grids
            // above, one crossed by none of the selected ducts is deleted; existing ones may serve
            // other ducts.
            var staleStations = stationInfos.Where(s => s.Item3 == 0 && allExistingStationLines.Count == 0).Select(s => new ElementId(s.Item1)).ToList();
            if (staleStations.Count > 0)
            {
                using (var t = new Transaction(doc, "Tendon Station Cleanup"))
                {
                    if (TransactionStatus.Started == t.Start())
                    {
                        doc.Delete(staleStations);

                        if (t.Commit() != TransactionStatus.Committed)
                            t.RollBack();
                    }
                }
            }

            // When no duct survived, the optional callback shows a warning and nothing is
            // restyled; any grid-made station lines were all uncrossed and so were queued for
            // deletion above.
            if (newDuctsWithStationLocations.Count == 0)
            {
                notification?.Invoke(LocalResources.Instance.GetString("WARNING_TENDON_CONVERT_TITLE"),
                    LocalResources.Instance.GetString("WARNING_TENDON_CONVERT_MSG"));
                return false;
            }

            // All restyling and property writes share one transaction, so a failed commit rolls
            // every duct back and the method returns false.
            var propertyManager = new PropertyManager(doc);
            using (var t = new Transaction(doc, "Define Tendon Lines"))
            {
                if (TransactionStatus.Started == t.Start())
                {
                    foreach (var newDuct in newDuctsWithStationLocations)
                    {
                        // Setting the duct style here is what later lets ModelCurveIsTendonDuct
                        // and the line style filters recognise the curve as a duct.
                        newDuct.ModelCurve.LineStyle = ductLinestyle;
                        if (projectOntoFloors)
                        {
                            newDuct.ModelCurve.GeometryCurve = newDuct.NewCurve;
                        }
                        propertyManager.StoreProperties(newDuct.ModelCurve, newDuct.Properties);
                    }

                    if (t.Commit() != TransactionStatus.Committed)
                    {
                        t.RollBack();
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Cuts a curve to the part that lies within a floor: first by solid intersection with the
        /// floor's fine geometry, then, if that finds nothing, by ray casting against the floor's
        /// mesh in a temporary 3D view. Returns null for null input, when no ray hits, or when the
        /// fallback throws.
        /// </summary>
        public static Curve IntersectWithFloor(Document doc, Curve curve, Floor floor)
        {
            if (curve == null || floor == null) return null;

            var geo = floor.get_Geometry(new Options
            {
                DetailLevel = ViewDetailLevel.Fine,
            });

            // Uses the first geometry object that is a solid with at least one face.
            var solid = (geo?.First(g => (g as Solid)?.Faces.Size > 0)) as Solid;

            var r_int = solid.IntersectWithCurve(curve,
                new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside });
            // Only the first inside segment is kept, so a curve that passes through the floor
            // several times is cut to its first piece.
            if (r_int.SegmentCount > 0)
            {
                return r_int.GetCurveSegment(0);
            }


            // fallback:
            // cast rays in the model towards (through) the floor, choose starting/end parameter from the first/last hit
            try
            {
                Curve modCurve = null;

                // The ReferenceIntersector needs a 3D view; TemporaryView3D supplies one for the
                // lifetime of the using block.
                using (var view = new TemporaryView3D(doc))
                {
                    var ri = new ReferenceIntersector(floor.Id,
                        FindReferenceTarget.Mesh,
                        view.View);

                    // A hit closer than this to the ray origin means the tessellation point itself
                    // lies on the floor mesh.
                    var dist = 1e-5;

                    // start
                    var points = curve.Tessellate();
                    // Walking forward from the curve start, each ray goes from one tessellation
                    // point towards the next; the latest hit is kept and the walk stops once a hit
                    // lies at the ray origin. Rays are unbounded, so a hit may lie beyond the next
                    // point.
                    XYZ startpt = null;
                    XYZ p0 = points.FirstOrDefault();
                    foreach (var p in points.Skip(1))
                    {
                        var ray = p - p0;
                        var ref_hit = ri.FindNearest(p0, ray);
                        if (ref_hit != null)
                        {
                            startpt = ref_hit.GetReference().GlobalPoint;
                            if (ref_hit.Proximity < dist)
                            {
                                break;
                            }
                        }

                        p0 = p;
                    }

                    // end
                    XYZ endpt = null;
                    // The same walk runs backwards from the curve end to find the end point.
                    p0 = points.LastOrDefault();
                    foreach (var p in points.Reverse().Skip(1))
                    {
                        var ray = p - p0;
                        var ref_hit = ri.FindNearest(p0, ray);
                        if (ref_hit != null)
                        {
                            endpt = ref_hit.GetReference().GlobalPoint;
                            if (ref_hit.Proximity < dist)
                            {
                                break;
                            }
                        }

                        p0 = p;
                    }

                    // Hit points are projected onto the original curve to get parameters; a side
                    // without a hit keeps the curve's own end, read as normalized 0 or 1 through
                    // ComputeRawParameter.
                    if (startpt != null || endpt != null)
                    {
                        var p0_u = (startpt != null)
                            ? curve.Project(startpt).Parameter
                            : curve.ComputeRawParameter(0.0);
                        var p1_u = (endpt != null)
                            ? curve.Project(endpt).Parameter
                            : curve.ComputeRawParameter(1.0);

                        // The curve is cloned so the input stays unchanged, and the copy is
                        // trimmed to the two parameters.
                        modCurve = curve.Clone();
                        modCurve.MakeBound(p0_u, p1_u);
                    }
                }

                return modCurve;
            }
            catch (Exception exc)
            {
                // Any failure in the ray cast fallback yields null, the same result as no hit.
                return null;
            }
        }

        /// <summary>
        /// Returns the location of the intersection results in the given curve.
        /// </summary>
        public static double GetLocationFromCurveIntersection(Curve curve, IntersectionResultArray results)
        {
            // Measures from the curve's start parameter to the first intersection only. For a line
            // the parameter difference is a length in feet; for an arc it is multiplied by the
            // radius, so radius 10 with a hit 0.5 past the start parameter gives 5 feet before
            // FeetToMeter. Any other curve type, such as a HermiteSpline from
            // CreateTesselatedGroundViewCurve, gives 0.0.
            double location = 0.0;
            if (curve is Line line)
            {
                location = (results[0].UVPoint.U - line.GetEndParameter(0)).FeetToMeter();
            }
            else if (curve is Arc arc)
            {
                location = ((results[0].UVPoint.U - arc.GetEndParameter(0)) * arc.Radius).FeetToMeter();
            }
            return location;
        }

        /// <summary>
        /// Returns the location at the end (first or second) of a curve.
        /// </summary>
        public static double GetEndLocation(Curve curve, int index)
        {
            // Any index other than 0 means the far end, so index 0 gives 0.0 and any other index
            // the full length; a line from parameter 2 to 12 gives 10 feet before conversion.
            // Curves that are neither lines nor arcs give 0.0 for both ends.
            int i = (index == 0) ? 0 : 1;
            double location = 0.0;
            if (curve is Line line)
            {
                location = (line.GetEndParameter(i) - line.GetEndParameter(0)).FeetToMeter();
            }
            else if (curve is Arc arc)
            {
                location = ((arc.GetEndParameter(i) - arc.GetEndParameter(0)) * arc.Radius).FeetToMeter();
            }
            return location;
        }


        /// <summary>
        /// Computes an outline for all of the curves.
        /// </summary>
        public static Outline GetOutline(IEnumerable<ModelCurve> curves)
        {
            // Stays null when no curve yields geometry with a bounding box, including for an empty
            // sequence.
            Outline outline = null;
            Options opt = new Options
            {
                DetailLevel = ViewDetailLevel.Medium,
                ComputeReferences = false
            };

            foreach (var c in curves)
            {
                var bbox = c.get_Geometry(opt)?.GetBoundingBox();
                if (null != bbox)
                {
                    // The first box sets the outline; later boxes only widen it through their min
                    // and max corners.
                    if (null == outline)
                    {
                        outline = new Outline(bbox.Min, bbox.Max);
                    }
                    else
                    {
                        outline.AddPoint(bbox.Min);
                        outline.AddPoint(bbox.Max);
                    }
                }
            }
            return outline;
        }

        /// <summary>
        /// Gets all grid curves in the document that intersect with a given outline.
        /// </summary>
        public static List<(int Id, Curve Curve)> GetGridCurves(Document doc, Outline curvesOutline)
        {
            // filter grid curves
            var grids = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(Grid))
                .ToElements()
                .Cast<Grid>().ToList();

            // Each entry pairs the grid's integer element id with its curve flattened to Z = 0;
            // the flattened curve can be null when CreateGroundViewCurve fails, which the callers
            // check.
            var result = new List<(int, Curve)>();
            var usedGrids = new List<Grid>();

            foreach (Grid g in grids)
            {
                Outline gridCurveOutline = g.GetExtents();
                // A grid is used when its extents meet the outline within a tolerance of 1.0.
                if (curvesOutline.Intersects(gridCurveOutline, 1.0))
                {
                    usedGrids.Add(g);
                    result.Add((g.Id.IntegerValue, CreateGroundViewCurve(g.Curve)));
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a ground view curve by transforming the Z-coordinate of the curve points to zero.
        /// </summary>
        public static Curve CreateGroundViewCurve(Curve curve)
        {
            // Lines and arcs are rebuilt exactly from flattened points; an arc passes through its
            // flattened start, end and mid-parameter point. Other curve types and any that throw
            // go to the tessellated version. A vertical line, for example, flattens to two equal
            // points, Line.CreateBound throws, and the tessellated path fails the same way and
            // returns null.
            try
            {
                XYZ startPt = curve.GetEndPoint(0);
                XYZ endPt = curve.GetEndPoint(1);

                if (curve is Line)
                {
                    return Line.CreateBound(
                        startPt - (XYZ.BasisZ * startPt.Z),
                        endPt - (XYZ.BasisZ * endPt.Z));

                } else if (curve is Arc)
                {
                    // Evaluation is not normalized, so the midpoint of the two raw end parameters
                    // is used directly.
                    var midPt = curve.Evaluate((curve.GetEndParameter(0) + curve.GetEndParameter(1)) * 0.5, false);

                    return Arc.Create(
                        startPt - (XYZ.BasisZ * startPt.Z),
                        endPt - (XYZ.BasisZ * endPt.Z),
                        midPt - (XYZ.BasisZ * midPt.Z));
                }
            }
            catch (Exception exc)
            {
            }

            return CreateTesselatedGroundViewCurve(curve);
        }

        /// <summary>
        /// Creates a ground view curve by transforming the Z-coordinate of the curve eval points to zero.
        /// </summary>
        public static Curve CreateTesselatedGroundViewCurve(Curve curve)
        {
            try
            {
                // A tessellation of exactly two points becomes a straight line between them.
                var pts = curve.Tessellate();
                if (pts.Count == 2)
                {
                    var a = pts[0];
                    var b = pts[1];
                    return Line.CreateBound(
                        new XYZ(a.X, a.Y, 0.0),
                        new XYZ(b.X, b.Y, 0.0));
                }

                // Otherwise the flattened points are checked for lying on one straight line before
                // choosing between a line and a spline.
                var polyline = PolyLine.Create(
                    pts.Select(p => new XYZ(p.X, p.Y, 0.0)).ToList());

                // Check if the polyline is a straight line BasisX
                var coordenumerator = polyline.GetCoordinates().GetEnumerator();
                // hasNext ends true only if every point after the second gives the same X
                // component of the unit direction from the first point, within 1e-7; it ends false
                // when there is a single point or any point differs. Only the X component of each
                // direction is compared.
                double dotprod = 0.0;
                var hasNext = coordenumerator.MoveNext();
                if (hasNext)
                {
                    var start = coordenumerator.Current;
                    if (hasNext = coordenumerator.MoveNext())
                    {
                        var dirVector = (coordenumerator.Current - start).Normalize();
                        dotprod = dirVector.DotProduct(XYZ.BasisX);
                        while (hasNext && coordenumerator.MoveNext())
                        {
                            dirVector = (coordenumerator.Current - start).Normalize();
                            hasNext = Math.Abs(dotprod - dirVector.DotProduct(XYZ.BasisX)) < 1e-7;
                        }
                    }
                }
                
                // A straight result becomes a line from the first to the last point; otherwise a
                // non-periodic HermiteSpline through all flattened points.
                return hasNext
                    ? Line.CreateBound(polyline.GetCoordinates().First(), polyline.GetCoordinates().Last())
                    : HermiteSpline.Create(polyline.GetCoordinates(), false);
            }
            catch (Exception exc)
            {
            }

            // Reached only when building the line, polyline or spline throws.
            return null;
        }

        /// <summary>
        /// Creates model lines from grid curves.
        /// </summary>
        private static List<(int, Curve, int)> CreateModelLinesFromGrid(
            Document doc, Outline curvesOutline, Solid cropSolid)
        {
            // Each entry is (new station line id, flattened grid curve, crossing count 0), the
            // tuple shape ConvertModelineToDuct counts crossings in. After an exception the
            // entries gathered so far are returned.
            var result = new List<(int, Curve, int)>();
            try
            {
                var ductStationLinestyle = GetTendonDuctStationCurveStyle(doc);
                // Grids are chosen by the selection outline, not by the crop solid.
                var groundViewCurves = GetGridCurves(doc, curvesOutline);
                if (groundViewCurves.Count > 0)
                {
                    using (var t = new Transaction(doc, "Create Tendon Duct Stations"))
                    {
                        if (Autodesk.Revit.DB.TransactionStatus.Started == t.Start())
                        {
                            var opt = new SolidCurveIntersectionOptions { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside };
                            foreach (var gc3d in groundViewCurves)
                            {
                                if (null != gc3d.Item2)
                                {
                                    // Station lines are raised to the height of the outline's
                                    // center: a horizontal sketch plane through that center holds
                                    // them, and the flattened grid curve is moved up by its Z. A
                                    // new sketch plane is created for every grid.
                                    var pt = (curvesOutline.MaximumPoint + curvesOutline.MinimumPoint).Multiply(0.5);
                                    var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, pt);
                                    var sketchPlane = SketchPlane.Create(doc, plane);

                                    var trans = Transform.CreateTranslation(XYZ.BasisZ.Multiply(pt.Z));
                                    var curve = gc3d.Item2.CreateTransformed(trans);
                                    // The raised curve is cut to its first segment inside the
                                    // floor-based crop solid; with no segment inside, the whole
                                    // grid curve is drawn.
                                    var r_int = cropSolid.IntersectWithCurve(curve, opt);
                                    if (r_int.SegmentCount > 0)
                                    {
                                        curve = r_int.GetCurveSegment(0);
                                    }

                                    var newLine = doc.Create.NewModelCurve(curve, sketchPlane);
                                    newLine.LineStyle = ductStationLinestyle;
                                    // The stored curve is the flat grid curve, not the cropped
                                    // one, so ducts are tested against the whole grid line in
                                    // plan.
                                    result.Add((newLine.Id.IntegerValue, gc3d.Item2, 0));
                                }
                            }

                            if (t.Commit() != TransactionStatus.Committed)
                                t.RollBack();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are only reported; the caller continues with whatever was collected.
                Debug.rvt_assert(false, "Exception occurred during creation of model curves from grid:\n" + exc.Message);
            }
            return result;
        }

        /// <summary>
        /// Gets location/model-line information about the given tendon-duct. If the ductCurve is no duct nor even a model line, it returns null.
        /// </summary>
        public static List<ESTendonDuctStation> GetCurrentTendonDuctStations(Document doc, ModelCurve ductCurve)
        {
            // Null throws; a curve not styled as a duct, a missing station style or a duct that
            // cannot be flattened gives null.
            if (ductCurve == null) throw new ArgumentNullException(nameof(ductCurve));

            if (!ModelCurveIsTendonDuct(ductCurve))
                return null;

            var ductStationLinestyle = GetTendonDuctStationCurveStyle(doc);
            if (ductStationLinestyle == null)
                return null;

            // get the properties
            var pm = new PropertyManager(doc);
            // The stored properties may be missing or of another type, leaving ductProps null; the
            // stations are still computed from the model.
            var ductProps = pm.getProperties(ductCurve) as ESTendonDuctProperties;

            // filter grid curves
            var outline = GetOutline(new [] { ductCurve }).Extend(1.0);

            var bbFilter = new BoundingBoxIntersectsFilter(outline);
            // Only station lines whose boxes meet this duct's own grown bounding box are
            // considered.
            var allExistingStationLines = new FilteredElementCollector(doc)
                .OfClass(typeof(CurveElement))
                .WherePasses(bbFilter)
                .ToElements()
                .Where(c => ModelCurveIsTendonDuctStation(c as ModelCurve))
                .Cast<ModelCurve>().ToList();

            var stationInfos = allExistingStationLines
                .Select(c => (c.Id.IntegerValue, CreateGroundViewCurve(c.GeometryCurve)))
                .ToList();

            // model line curve
            var groundViewCurve = CreateGroundViewCurve(ductCurve.GeometryCurve);
            if (null == groundViewCurve)
                return null;

            // Find all intersections with grid-curves.
            var currentStations = new List<(int IdMarkingElement, double LineLocation)>();
            // These flags record whether some station line crosses the duct exactly at its start
            // or end parameter, as judged by Utils.Math.isEqual; only the first intersection point
            // of each crossing is checked.
            var lastStationAtStart = false;
            var lastStationAtEnd = false;
            foreach (var station in stationInfos.Where(s => null != s.Item2)) // Filter Null.
            {
                IntersectionResultArray resultArray;
                if (groundViewCurve.Intersect(station.Item2, out resultArray) == SetComparisonResult.Overlap)
                {
                    var location = GetLocationFromCurveIntersection(groundViewCurve, resultArray);
                    currentStations.Add((station.Item1, location));

                    // merge the new stations into the current ones
                    var uStationLocation = resultArray[0].UVPoint.U;
                    if (!lastStationAtStart)
                        lastStationAtStart = Utils.Math.isEqual(uStationLocation, groundViewCurve.GetEndParameter(0));

                    if (!lastStationAtEnd)
                        lastStationAtEnd = Utils.Math.isEqual(uStationLocation, groundViewCurve.GetEndParameter(1));
                }
            }

            // Ends without a station get marker entries: Int32.MinValue at location 0 for the
            // start and Int32.MaxValue at the full length for the end. Crossings lie on the
            // bounded curve, so after the sort the start marker comes first and the end marker
            // last.
            if (!lastStationAtStart)
                currentStations.Add((Int32.MinValue, GetEndLocation(groundViewCurve, 0)));

            if (!lastStationAtEnd)
                currentStations.Add((Int32.MaxValue, GetEndLocation(groundViewCurve, 1)));

            // sort by locations
            currentStations.Sort(TendonDuctStationLocationComparison);

            // create tendon station props sorted by locations
            var currentProps = new List<ESTendonDuctStation>();
            // The returned stations carry only marking id and location; every other value is
            // whatever ESTendonDuctStation sets by default.
            foreach (var currentStation in currentStations)
            {
                var stationProps = new ESTendonDuctStation
                {
                    MarkingElementId = currentStation.IdMarkingElement,
                    Location = currentStation.LineLocation,
                };
                currentProps.Add(stationProps);
            }

            if (ductProps != null && ductProps.Stations.Count > 0)
            {
                // update properties in current selection
                var invalidId = ElementId.InvalidElementId.IntegerValue;
                // Stored stations with a marking id above InvalidElementId's value are matched by
                // id and updated with the recomputed ones. The start marker Int32.MinValue is
                // below that value and skipped here, while the end marker Int32.MaxValue passes
                // and can match an end marker stored earlier.
                var definedStationProps = ductProps.Stations.Where(p => p.MarkingElementId > invalidId);
                foreach (var stationProps in definedStationProps)
                {
                    var cp = currentProps.FirstOrDefault(s => s.MarkingElementId == stationProps.MarkingElementId);
                    if (cp != null)
                    {
                        stationProps.Update(cp);
                    }
                }
            }

            // Marker stations are also matched by location: the stored station at the first
            // current entry's location, the start marker, is updated from it, and likewise the
            // last entry for the end.
            if (!lastStationAtStart)
            {
                var current0Location = currentStations.First().LineLocation;
                var stationToModify = ductProps?.Stations.FirstOrDefault(
                    s => Utils.Math.isEqual(s.Location, current0Location));
                if (stationToModify != null)
                {
                    stationToModify.Update(currentProps.First());
                }
            }
            if (!lastStationAtEnd)
            {
                var current1Location = currentStations.Last().LineLocation;
                var stationToModify = ductProps?.Stations.FirstOrDefault(
                    s => Utils.Math.isEqual(s.Location, current1Location));
                if (stationToModify != null)
                {
                    stationToModify.Update(currentProps.Last());
                }
            }

            return currentProps;
        }

        /// <summary>
        /// Gets location/model-line information about the given tendon-curves. Only model line curves with correct Style (see <see cref="TendonDuctCurveStyleName"/>)
        /// are in the result.
        /// </summary>
        public static Dictionary<int, List<(int IdMarkingElement, double LineLocation)>> 
            GetCurrentTendonDuctStations(Document doc, IEnumerable<ModelCurve> modelCurves, RvtUIMessage repeater = null)
        {
            // fail-safe definition of return type
            Dictionary<int, List<(int IdMarkingElement, double LineLocation)>>
                result = new Dictionary<int, List<(int IdMarkingElement, double LineLocation)>>();

            // Null throws; if a style is missing or no curve has the duct style, the empty
            // dictionary is returned.
            if (modelCurves == null) throw new ArgumentNullException(nameof(modelCurves));

            var ductLinestyle = GetTendonDuctCurveStyle(doc);
            var ductStationLinestyle = GetTendonDuctStationCurveStyle(doc);
            if (ductLinestyle == null || ductStationLinestyle == null)
                return result;

            // filter tendonducts
            var ductCurves = modelCurves.Where(c => c.LineStyle.Id == ductLinestyle.Id).ToList();
            if (ductCurves == null || ductCurves.Count() == 0)
                return result;

            // filter grid curves
            var outline = GetOutline(modelCurves).Extend(1.0);
            // The filter box covers all given curves, ducts or not.
            var bbFilter = new BoundingBoxIntersectsFilter(outline);


            var allExistingStationLines = new FilteredElementCollector(doc)
                .OfClass(typeof(CurveElement))
                .WherePasses(bbFilter)
                .ToElements()
                .Cast<CurveElement>()
                .Where(l => l.LineStyle.Id == ductStationLinestyle.Id)
                .ToList();

            var stationInfos = allExistingStationLines
                .Select(c => (c.Id.IntegerValue, CreateGroundViewCurve(c.GeometryCurve)))
                .ToList();

            // Each duct gets its list under its element id's integer value; passing the same duct
            // twice makes Dictionary.Add throw ArgumentException. Non-duct curves and ducts that
            // cannot be flattened are left out.
            foreach (var ductCurve in modelCurves)
            {
                if (ductCurve.LineStyle.Id != ductLinestyle.Id)
                    continue;

                var groundViewCurve = CreateGroundViewCurve(ductCurve.GeometryCurve);
                if (null == groundViewCurve)
                {
                    Debug.rvt_assert(false, "Failed to create Tendon Duct in ground view!");
                    continue;
                }

                // Find all intersections with grid-curves.
                var currentStations = new List<(int IdMarkingElement, double LineLocation)>();
                // Same end detection and Int32.MinValue / Int32.MaxValue end markers as the
                // single-duct overload, but entries stay plain (id, location) pairs and no stored
                // properties are read.
                var uStation0_available = false;
                var uStation1_available = false;
                foreach (var station in stationInfos)
                {
                    IntersectionResultArray resultArray;
                    if (null != station.Item2 &&
                        groundViewCurve.Intersect(station.Item2, out resultArray) == SetComparisonResult.Overlap)
                    {
                        var location = GetLocationFromCurveIntersection(groundViewCurve, resultArray);
                        currentStations.Add((station.Item1, location));

                        // merge the new stations into the current ones
                        var uStationLocation = resultArray[0].UVPoint.U;
                        if (!uStation0_available)
                            uStation0_available = Utils.Math.isEqual(uStationLocation, groundViewCurve.GetEndParameter(0));

                        if (!uStation1_available)
                            uStation1_available = Utils.Math.isEqual(uStationLocation, groundViewCurve.GetEndParameter(1));
                    }
                }

                if (!uStation0_available)
                    currentStations.Add((Int32.MinValue, GetEndLocation(groundViewCurve, 0)));

                if (!uStation1_available)
                    currentStations.Add((Int32.MaxValue, GetEndLocation(groundViewCurve, 1)));

                // sort by locations
                currentStations.Sort(TendonDuctStationLocationComparison);
                
                // store in result
                result.Add(ductCurve.Id.IntegerValue, currentStations);
            }

            return result;
        }

        
    }
}
