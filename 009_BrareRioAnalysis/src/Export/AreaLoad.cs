/*
 * Turns one Revit area load into exportable loops of load points. create chooses between three
 * paths. A load with no host has each of its reference loops tessellated into points. A hosted
 * load whose surface has a structural area number becomes a single force point that references
 * that area. A hosted load without such a number keeps only its largest loop. Tessellation first
 * goes through determineTessellationCounts, which thins dense curves to keep a load near 63
 * segments. addForcesToLoadPoints then places the load's force vectors on the points that match
 * its reference points.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.Utils;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Analysis.Export
{
    internal sealed class AreaLoad : LoadExportableBase
    {
        /// <summary>
        /// The points of one loop in order; the list passed in is stored as is, and the constructor
        /// rejects null.
        /// </summary>
        private readonly ICollection<LoadPoint> m_loadLoop;

        private AreaLoad(ICollection<LoadPoint> loadLoop, LoadBase loadElement) :
            base(loadElement)
        {
            if (loadLoop == null)
            {
                throw new ArgumentNullException();
            }

            m_loadLoop = loadLoop;
        }

        public IEnumerable<LoadPoint> LoadLoop { get { return m_loadLoop; } }

        /// <summary>
        /// Returns an empty sequence when the load has no reference points, or else one AreaLoad
        /// per loop. In the surface-reference case it returns exactly one. A null load or a loop
        /// that cannot be determined throws ExportableException.
        /// </summary>
        public static IEnumerable<AreaLoad> create(Autodesk.Revit.DB.Structure.AreaLoad load, StructuralNumberProvider sIdProvider)
        {
            if (load == null)
            {
                throw new ExportableException("AreaLoad is null");
            }

            IList<AreaLoad> areaLoads = new List<AreaLoad>();

            // Check if the Load should be skipped
            if (load.NumRefPoints == 0)
            {
                // Skipping here is not an error; the caller just gets no exportables for this
                // load.
                return areaLoads;
            }

            /// Normal Area Loads on Floors and walls
            if (load.HostElement == null)
            {
                CurveArrArray refLines = LoadHelper.extractAndReorderLoops(load);
                List<List<LoadPoint>> loadLoops = createLoadPoints(refLines);

                // createLoadPoints returns null only when the tessellation counts could not be
                // determined.
                if (loadLoops == null)
                {
                    throw new ExportableException("AreaLoad: unable to determine load loops", load.Id);
                }

                // Forces have to be added after the loops exist, because they are matched to loop
                // points by coordinates.
                addForcesToLoadPoints(load, loadLoops);

                foreach (List<LoadPoint> loadLoop in loadLoops)
                {
                    areaLoads.Add(new AreaLoad(loadLoop, load));
                }
            }

            /// Surface Area Loads are added with their SID, no need to create 
            else
            {
                Debug.rvt_assert(load.HostElement is AnalyticalModelSurface);

                // A positive id means the host area has a structural number; zero or less falls
                // back to exporting the geometry.
                int sId = sIdProvider.GetStructuralAreaId(load.HostElementId);
                if (sId > 0)
                {
                    XYZ coordinates = new XYZ(0, 0, 0);
                    // 0.0032808398950131233 equals 0.001 / 0.3048, the same scaling that
                    // addForcesToLoadPoints applies in two steps. Only ForceVector1 is used on
                    // this path.
                    var force = load.ForceVector1 * 0.0032808398950131233;
                    XYZ moment = new XYZ(0, 0, 0);

                    List<LoadPoint> points = new List<LoadPoint>();
                    points.Add(new LoadPoint(coordinates, force, moment));

                    AreaLoad areaLoad = new AreaLoad(points, load);
                    // Sets the inherited reference directly, so the area is identified by its SAR
                    // number rather than by the single point at the origin.
                    areaLoad.m_reference = new LoadReference(LoadReference.ElementType.SAR, sId);

                    areaLoads.Add(areaLoad);
                }
                else
                {
                    CurveArrArray curveLoops = LoadHelper.extractAndReorderLoops(load);
                    // Only the loop with the largest area is kept, so any other loops of this load
                    // are dropped on this path.
                    CurveArray largestArea = GeometryHelper.determineLargestAreaLoop(curveLoops);

                    List<List<LoadPoint>> areaLoadPoints = createLoadPoints(largestArea);

                    // Unlike the unhosted path, an empty result also throws here.
                    if (areaLoadPoints == null || areaLoadPoints.Count == 0)
                    {
                        throw new ExportableException("AreaLoad: Failed to determine load loops.", load.Id);
                    }

                    addForcesToLoadPoints(load, areaLoadPoints);

                    foreach (var points in areaLoadPoints)
                    {
                        areaLoads.Add(new AreaLoad(points, load));
                    }
                }
            }

            return areaLoads;
        }

        /// <summary>
        /// Wraps a single loop so that both paths share one tessellation routine and one point
        /// limit.
        /// </summary>
        private static List<List<LoadPoint>> createLoadPoints(CurveArray curveArray)
        {
            CurveArrArray curveArrArray = new CurveArrArray();
            curveArrArray.Append(curveArray);
            return createLoadPoints(curveArrArray);
        }

        private static List<List<LoadPoint>> createLoadPoints(CurveArrArray curveArrays)
        {
            List<List<LoadPoint>> loadLoops = new List<List<LoadPoint>>();

            // reduce the number of tessellation segments if loops are too denselly discretized
            Dictionary<Curve, int> tessellationcounts = determineTessellationCounts(curveArrays);
            if (tessellationcounts == null)
                return null;

            foreach (CurveArray curveArray in curveArrays)
            {
                List<LoadPoint> loadLoop = new List<LoadPoint>(32);

                foreach (Curve curve in curveArray)
                {
                    IList<XYZ> tessellation = null;

                    // Curves the map picked for reduction are resampled to the given point count;
                    // all others keep Revit's own tessellation.
                    if (tessellationcounts.ContainsKey(curve))
                    {
                        int tessPts = tessellationcounts[curve];
                        tessellation = CurveGeometryHelper.tessellateCurve(curve, tessPts);
                    }
                    else
                    {
                        tessellation = curve.Tessellate();
                    }

                    // GetEndPoint less than TessellatedPoints.
                    for (int i = 0; i < tessellation.Count - 1; i++)
                    {
                        // The loop stops one short of the last tessellated point, so a vertex
                        // shared by connected curves is stored once. For example, a square of four
                        // lines with two points each gives 4 load points, not 8.
                        var point = Units.pt2m(tessellation[i]);
                        LoadPoint loadPoint = new LoadPoint(point);
                        loadLoop.Add(loadPoint);
                    }
                }

                // Short loops are still added here; addForcesToLoadPoints warns about them and
                // leaves them without forces.
                loadLoops.Add(loadLoop);
            }

            return loadLoops;
        }

        /// <summary>
        /// With one reference point the force is constant and is stored only on the first point of
        /// each loop. With two or three, each reference point's force goes to the first loop point
        /// that is almost equal to it, and a reference point with no match assigns nothing. More
        /// than three throws.
        /// </summary>
        private static void addForcesToLoadPoints(Autodesk.Revit.DB.Structure.AreaLoad load, List<List<LoadPoint>> loadLoops)
        {
            var numberOfReferencePoints = load.NumRefPoints;
            var isConstantForce = numberOfReferencePoints == 1;

            Transform areaLoadCoordinateSystem = null;

            // Apply the Work Plane Loads if so configured in the engineering tab.
            if (isOrientedToWorkPlane(load))
            {
                // When isOrientedToWorkPlane is true, each force is later rotated by this
                // transform through OfVector; otherwise it stays in its given axes.
                areaLoadCoordinateSystem = getWorkPlaneCoordinateSystem(load);
            }

            for (int i = 0; i < numberOfReferencePoints; ++i)
            {
                // Converted with the same pt2m as the loop points, so the IsAlmostEqualTo
                // comparison below works in matching units.
                XYZ refPoint = Units.pt2m(load.GetRefPoint(i));
                XYZ force;

                switch (i)
                {
                    case (0):
                        force = load.ForceVector1;
                        break;
                    case (1):
                        force = load.ForceVector2;
                        break;
                    case (2):
                        force = load.ForceVector3;
                        break;
                    default:
                        force = new XYZ();
                        throw new Exception("Only 3 Force Vectors are valid.");
                }

                // For example, a component of 304.8 becomes 1000 after the division and 1.0 after
                // the multiplication.
                force = force.Divide(0.3048);
                force = force * 0.001;

                if (areaLoadCoordinateSystem != null)
                {
                    force = areaLoadCoordinateSystem.OfVector(force);
                }

                foreach (List<LoadPoint> loadLoop in loadLoops)
                {
                    // Loops with at most two points trip the assert, log a warning and get no
                    // force, but they remain in the caller's list.
                    if (loadLoop.Count <= 2)
                    {
                        Debug.rvt_assert(false);
                        Application.Instance.logWarning("Load loop with less than 3 points found. Skipping loop.");
                        continue;
                    }

                    if (isConstantForce)
                    {
                        var loadPoint = loadLoop[0];
                        loadPoint.ForceVector = force;
                    }
                    else
                    {
                        foreach (LoadPoint loadPoint in loadLoop)
                        {
                            // The break means only the first matching point takes the force, even
                            // if points are duplicated.
                            if (loadPoint.Coordinates.IsAlmostEqualTo(refPoint))
                            {
                                loadPoint.ForceVector = force;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty map when no reduction is needed, a map from curve to new point count
        /// when it is, and null when the excess cannot be removed or an exception occurs. Example:
        /// with a total of 80 segments and reducible curves A (10 points) and B (40 points), 17
        /// must go. A comes first: 17/2 = 8 gives 2, which is raised to the minimum of 5, so 5 are
        /// used. B then sheds the remaining 12 and keeps 28.
        /// </summary>
        private static Dictionary<Curve, int> determineTessellationCounts(CurveArrArray curveArrays)
        {
            try
            {
                Dictionary<Curve, int> tessellationsize = new Dictionary<Curve, int>();
                int sum = 0;

                foreach (CurveArray curveArray in curveArrays)
                {
                    foreach (Curve curve in curveArray)
                    {
                        IList<XYZ> tessellation = curve.Tessellate();
                        sum += tessellation.Count - 1; //Note: curve.GetEndPoint(0) equals curve.GetEndPoint(1), GetEndPoint less than TessellatedPoints.
                        // Only curves with more than 5 points can be thinned, because 5 is the
                        // floor each reduced curve keeps.
                        if (tessellation.Count > 5)
                            tessellationsize[curve] = tessellation.Count;
                    }
                }

                Dictionary<Curve, int> tessellationcounts = new Dictionary<Curve, int>();

                // Maximum number of allowed load points is 64
                if (sum <= 63)
                    return tessellationcounts;

                // The total is over the limit but no curve can be reduced.
                if (tessellationsize.Count == 0)
                {
                    Debug.rvt_assert(false);
                    return null;
                }

                int remaining = sum - 63;

                foreach (var item in tessellationsize.OrderBy(item => item.Value))
                {
                    var cv = item.Key;
                    var tesspts = tessellationsize[cv];
                    // Counts the curves still to process, including the current one, so the
                    // remaining excess is shared evenly among them.
                    var nCounts = tessellationsize.Count - tessellationcounts.Count;
                    var minpts = remaining / nCounts;
                    int nloadpoints = tesspts - minpts;
                    if (nloadpoints < 5)
                        nloadpoints = 5;

                    int used = tesspts - nloadpoints;
                    remaining -= used;
                    tessellationcounts[cv] = nloadpoints;
                }

                // The floor of 5 points can leave excess that nothing absorbs; that case counts as
                // failure.
                if (remaining > 0)
                {
                    Debug.rvt_assert(false);
                    return null;
                }

                return tessellationcounts;
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into null, which create reports as unable to
                // determine load loops.
                Application.Instance.logError("CAreaLoad::determineTessellationCounts: Unexpected exception.", ex);
                return null;
            }
        }
    }
}
