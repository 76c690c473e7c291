/*
 * Holds a planar region made of one outer CurveLoop, optional inner CurveLoops and a base plane,
 * builds it from a Revit AreaLoad, and cuts it into smaller faces along splitter loops. Split
 * first records each crossing between face loops and splitters, and between splitters inside the
 * face, as stations that share one LoopIntersection per point. It then sorts the stations along
 * each loop, links them into predecessor and successor chains, and walks that graph turning
 * leftmost or rightmost to trace closed loops. The traced loops become outer loops of new faces,
 * and the remaining holes go to the smallest face that encloses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;

namespace BrareRio.Analysis.LoadDivision
{
    /// <summary>
    /// Loops are numbered 0 for OuterLoop and i for InnerLoops[i - 1]; station LoopIdx values and
    /// the idxLoop of isPointInFace use the same numbering, so the order of InnerLoops must not
    /// change while a split runs.
    /// </summary>
    public class Face
    {
        /*--CONSTANTS--------------------------------------------------------------------------*/
        private const double MIN_LENGTH = 1e-06;



        /*--ENUMERATOR-------------------------------------------------------------------------*/
        public enum LoopType
        {
            /// <summary>
            /// Marks a station on OuterLoop or an inner loop of this face; as the first enum value
            /// it sorts before SplitterLoop in CompareTo.
            /// </summary>
            FaceLoop,
            /// <summary>
            /// Marks a station on one of the splitter loops passed to Split, with LoopIdx as its
            /// index in that list.
            /// </summary>
            SplitterLoop
        }



        /*--CLASS------------------------------------------------------------------------------*/
        public class LoopIntersectionStation: IComparable
        {
            // Properties
            public LoopType LType;
            /// <summary>
            /// A station is one loop's passage through an intersection point: the loop (LType,
            /// LoopIdx), the curve within it (CurveIdx) and the parameter on that curve; -1 marks
            /// an unset index.
            /// </summary>
            public int LoopIdx { get; set; } = -1;
            public int CurveIdx { get; set; } = -1;
            public double CurveParameter { get; set; }
            /// <summary>
            /// Neighbouring stations on the same loop in order of increasing curve index and
            /// parameter, set in Split after sorting; null where an open splitter ends or where no
            /// tangent exists in that direction.
            /// </summary>
            public LoopIntersectionStation Successor { get; set; }
            public LoopIntersectionStation Predecessor { get; set; }
            /// <summary>
            /// Shared point object: stations of the loops crossing here are listed in its
            /// LoopStations, which is how getNextStationAndDirection switches from one loop to
            /// another.
            /// </summary>
            public LoopIntersection Intersection { get; set; }
            /// <summary>
            /// Unit directions leaving the point along the loop forward (ascending) and backward
            /// (descending); at a vertex between two curves they come from the adjacent curves, so
            /// they need not be opposite.
            /// </summary>
            public XYZ TangentAscending { get; set; }
            public XYZ TangentDescending { get; set; }
            /// <summary>
            /// One flag per combination of walking direction along the loop and turn rule (CCW
            /// keeps the leftmost exit, CW the rightmost); a set flag means that outgoing edge is
            /// used or blocked, so createLoop neither starts nor continues through it.
            /// </summary>
            public bool VisitedAscendingCCW { get; set; }
            public bool VisitedAscendingCW { get; set; }
            public bool VisitedDescendingCCW { get; set; }
            public bool VisitedDescendingCW { get; set; }

            // Methods
            public int CompareTo(object obj)
            {
                // Returns -1 for any object that is not a station, placing this station first.
                if (!(obj is LoopIntersectionStation))
                    return -1;

                LoopIntersectionStation other = obj as LoopIntersectionStation;

                // Ordering is lexicographic over loop type, loop index, curve index and parameter,
                // so sorting one loop's stations lists them in walking order; e.g. (FaceLoop, 0,
                // 2, 0.3) precedes (FaceLoop, 0, 3, 0.1).
                int compLType = LType.CompareTo(other.LType);
                if (compLType != 0) return compLType;

                int compLIdx = LoopIdx.CompareTo(other.LoopIdx);
                if (compLIdx != 0) return compLIdx;

                int compCIdx = CurveIdx.CompareTo(other.CurveIdx);
                if (compCIdx != 0) return compCIdx;

                // Unlike Equals, the parameter comparison here is exact, without the MIN_LENGTH
                // tolerance.
                int compCParam = CurveParameter.CompareTo(other.CurveParameter);
                return compCParam;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is LoopIntersectionStation))
                    return false;

                LoopIntersectionStation other = obj as LoopIntersectionStation;

                // Equal means same loop and curve with parameters less than MIN_LENGTH apart;
                // List.Contains in insertIntersection and tuple comparison in createLoop rely on
                // this to treat a vertex reported twice as one station.
                if (LType != other.LType ||
                    LoopIdx != other.LoopIdx ||
                    CurveIdx != other.CurveIdx ||
                    Math.Abs(CurveParameter - other.CurveParameter) >= MIN_LENGTH)
                {
                    return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                // Combines the same four fields that Equals compares with a multiply-add scheme.
                int hash = 17;
                hash = hash * 23 + LType.GetHashCode();
                hash = hash * 23 + LoopIdx.GetHashCode();
                hash = hash * 23 + CurveIdx.GetHashCode();
                hash = hash * 23 + CurveParameter.GetHashCode();
                return hash;
            }
        }


        /*--CLASS------------------------------------------------------------------------------*/
        public class LoopIntersection
        {
            // Properties
            public XYZ Point { get; set; }
            /// <summary>
            /// Every station at Point; insertIntersection adds any new result lying within
            /// MIN_LENGTH of Point to this list instead of creating a second intersection.
            /// </summary>
            public List<LoopIntersectionStation> LoopStations { get; set; } = new List<LoopIntersectionStation>();
        }



        /*--PROPERTIES-------------------------------------------------------------------------*/
        public CurveLoop OuterLoop { get; set; } = null;
        /// <summary>
        /// Empty by default; a hole's index here is one less than its LoopIdx in stations.
        /// </summary>
        public List<CurveLoop> InnerLoops { get; set; } = new List<CurveLoop>();
        /// <summary>
        /// Plane through the outer loop's point average with its computed normal; Split measures
        /// every angle and orientation test against its Normal.
        /// </summary>
        public Autodesk.Revit.DB.Plane BasePlane { get; set; } = null;
        /// <summary>
        /// A face is usable only with both an outer loop and a plane; the AreaLoad constructor
        /// leaves it invalid when the load has no loops.
        /// </summary>
        public bool IsValid => (OuterLoop != null && BasePlane != null);


        /*--METHODS----------------------------------------------------------------------------*/
        // Constructors
        public Face()
        {
            // Nothing contructed by default
        }
        /// <summary>
        /// Takes the loop with the largest tessellated area as the outer boundary and all others as
        /// holes, in the load's original order.
        /// </summary>
        public Face(AreaLoad load)
        {
            IList<CurveLoop> clList = load.GetLoops();
            // A null or empty loop list leaves OuterLoop and BasePlane null, so IsValid stays
            // false.
            if (clList == null || !clList.Any())
                return;

            // With a single loop no area comparison is needed; the plane passes through the mean
            // of its tessellation points, with the normal computed from those points.
            if (clList.Count == 1)
            {
                OuterLoop = clList.First();

                List<XYZ> pts = LoadDivisionUtilities.CalcTesselationPoints(this.OuterLoop);
                XYZ centroid = calcCentroid(pts);
                XYZ normal = calcNormal(pts);

                BasePlane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(normal, centroid);
                return;
            }

            List<List<XYZ>> pointsPerLoop = new List<List<XYZ>>();
            List<XYZ> normalPerLoop = new List<XYZ>();
            List<double> areaPerLoop = new List<double>();

            // Points, normal and area are kept per loop so the winning loop's points and normal
            // can be reused below without tessellating again.
            foreach (CurveLoop loop in clList)
            {
                List<XYZ> pts = LoadDivisionUtilities.CalcTesselationPoints(loop);
                XYZ normal = calcNormal(pts);
                // Each loop's area is measured against its own normal, and calcArea returns the
                // absolute value, so loop winding does not affect the comparison.
                double area = calcArea(pts, normal);

                pointsPerLoop.Add(pts);
                normalPerLoop.Add(normal);
                areaPerLoop.Add(area);
            }

            // Identify max-area loop as outer loop
            int idxMaxOuter = 0;
            // Strict greater-than keeps the earliest loop on ties, and a NaN area after the first
            // never wins; e.g. areas [4, 100, 9] give idxMaxOuter 1, so loop 1 becomes OuterLoop
            // and loops 0 and 2 become InnerLoops[0] and InnerLoops[1].
            double maxArea = areaPerLoop.First();
            for (int i = 0; i < areaPerLoop.Count; i++)
            {
                if (areaPerLoop[i] > maxArea)
                {
                    maxArea = areaPerLoop[i];
                    idxMaxOuter = i;
                }
            }

            // Walks the original list again so that hole order follows the load's loop order.
            int idxLoop = 0;
            foreach (CurveLoop loop in clList)
            {
                if (idxLoop == idxMaxOuter)
                    OuterLoop = loop;
                else
                    InnerLoops.Add(loop);

                idxLoop++;
            }

            XYZ centroidOuter = calcCentroid(pointsPerLoop[idxMaxOuter]);
            XYZ normalOuter = normalPerLoop[idxMaxOuter];

            BasePlane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(normalOuter, centroidOuter);
        }


        // Copy this face including all loops
        // if the flag "tessellated" is set true, then return loops with tessellated curves,
        // else return the original loops
        public List<CurveLoop> GetLoops(bool tessellated)
        {
            // The outer loop comes first in the result in both modes, followed by the holes in
            // InnerLoops order.
            List<CurveLoop> loops = new List<CurveLoop>();

            // Gather all loops
            List<CurveLoop> allLoops = new List<CurveLoop>();
            allLoops.Add(OuterLoop);
            allLoops.AddRange(InnerLoops);

            if (tessellated)
            {
                // All loops generated from curves
                foreach (CurveLoop loop in allLoops)
                {
                    CurveLoop tessLoop = new CurveLoop();
                    List<XYZ> tessPts = LoadDivisionUtilities.CalcTesselationPoints(loop);

                    // Joins consecutive tessellation points with straight lines and closes the
                    // polygon by linking the last point back to the first; e.g. points A, B, C
                    // give lines AB, BC and CA.
                    for (int idxPts = 0; idxPts < tessPts.Count; idxPts++)
                    {
                        XYZ pt0 = tessPts[idxPts];
                        XYZ pt1 = ((idxPts == tessPts.Count - 1) ? tessPts[0] : tessPts[idxPts + 1]);

                        // Segments shorter than MIN_LENGTH, such as those between duplicate
                        // points, are left out.
                        if (pt0.DistanceTo(pt1) >= MIN_LENGTH)
                            tessLoop.Append(Line.CreateBound(pt0, pt1));
                    }

                    loops.Add(tessLoop);
                }
                
            }
            else
            {
                // All loops copied directly
                loops.AddRange(allLoops);
            }

            return loops;
        }



        // Test if outer loop of face is planar
        public bool IsPlanar()
        {
            bool isPlanar = false;

            // CurveLoop.GetPlane throws when the loop is not planar, so success of the call is the
            // test; any exception, including one from a null OuterLoop, yields false.
            try
            {
                // Test planarity of outer loop
                Autodesk.Revit.DB.Plane pl = OuterLoop.GetPlane();
                isPlanar = true;
            }
            catch
            {
            }

            return isPlanar;
        }

        /// <summary>
        /// Returns the pieces this face is cut into: an empty list for an invalid face, at least a
        /// copy of the outer loop when nothing cuts it, and null if any step throws. The steps must
        /// run in this order, since linking needs sorted stations, traversal needs links and
        /// visited flags, and hole distribution needs every new face.
        /// </summary>
        public List<Face> Split(List<CurveLoop> splitLoops)
        {
            List<Face> newFaces = new List<Face>();

            try
            {
                if (IsValid == false)
                    return newFaces;
                    


                /* --- FIND INTERSECTIONS BETWEEN FACE AND SPLITTERS ---------------------------- */
                List<List<LoopIntersection>> intersectionsForLoop = new List<List<LoopIntersection>>();
                // Outer-loop crossings fill the first list of intersectionsForLoop and each hole
                // gets its own list after it, so list index equals face LoopIdx; splitter indices
                // restart at 0 for every face loop.
                List<LoopIntersection> intersectionsFaceSplitters = new List<LoopIntersection>();
                int idSplit = 0;
                foreach (CurveLoop splitter in splitLoops)
                {
                    calcIntersection(this, OuterLoop, LoopType.FaceLoop, 0, splitter, LoopType.SplitterLoop, idSplit++,
                                     BasePlane, intersectionsFaceSplitters);
                }
                intersectionsForLoop.Add(intersectionsFaceSplitters);

                int idxLpFace = 1;
                foreach (CurveLoop innerLoop in InnerLoops)
                {
                    List<LoopIntersection> intersectionsInnerLoops = new List<LoopIntersection>();
                    idSplit = 0;
                    foreach (CurveLoop splitter in splitLoops)
                    {
                        calcIntersection(this, innerLoop, LoopType.FaceLoop, idxLpFace, splitter, LoopType.SplitterLoop, idSplit++,
                                         BasePlane, intersectionsInnerLoops);
                    }
                    intersectionsForLoop.Add(intersectionsInnerLoops);

                    idxLpFace++;
                }

                List<LoopIntersection> intersectionsSplitters = new List<LoopIntersection>();
                // Each unordered pair of splitters is tested once (idSecond greater than idFirst);
                // insertIntersection keeps these crossings only where they fall strictly inside
                // the face.
                for (int idFirst = 0; idFirst < splitLoops.Count; idFirst++)
                {
                    CurveLoop first = splitLoops[idFirst];
                    for (int idSecond = idFirst + 1; idSecond < splitLoops.Count; idSecond++)
                    {
                        CurveLoop second = splitLoops[idSecond];
                        calcIntersection(this, first, LoopType.SplitterLoop, idFirst, second, LoopType.SplitterLoop, idSecond,
                                         BasePlane, intersectionsSplitters);
                    }
                }



                /* --- SORT STATIONS BY AVAILABILITY ON LOOPS ----------------------------------- */
                List<LoopIntersection> allIntersections = new List<LoopIntersection>();
                // Face crossings and splitter crossings are pooled so that each splitter's
                // stations are gathered from every intersection, whatever it was crossed by.
                foreach (List<LoopIntersection> intsc in intersectionsForLoop)
                    allIntersections.AddRange(intsc);
                allIntersections.AddRange(intersectionsSplitters);

                List<List<LoopIntersectionStation>> stationsFaceByLoop = new List<List<LoopIntersectionStation>>();
                idxLpFace = 0;
                foreach (List<LoopIntersection> intersecsFaceSplits in intersectionsForLoop)
                {
                    List<LoopIntersectionStation> sts = new List<LoopIntersectionStation>();
                    foreach (LoopIntersection intersec in intersecsFaceSplits)
                    {
                        // A face loop's list holds only its own FaceLoop stations; the splitter
                        // stations at the same points are reached later through
                        // Intersection.LoopStations.
                        IEnumerable<LoopIntersectionStation> availableStations = intersec.LoopStations.Where(s => s.LType == LoopType.FaceLoop && s.LoopIdx == idxLpFace);
                        if (availableStations.Any())
                            sts.AddRange(availableStations);
                    }
                    stationsFaceByLoop.Add(sts);

                    idxLpFace++;
                }
                // lists are not sorted! (by intention)

                List<List<LoopIntersectionStation>> stationsSplittersByLoop = new List<List<LoopIntersectionStation>>();
                for (int idLpSplitter = 0; idLpSplitter < splitLoops.Count; idLpSplitter++)
                {
                    List<LoopIntersectionStation> sts = new List<LoopIntersectionStation>();
                    foreach (LoopIntersection intersec in allIntersections)
                    {
                        IEnumerable<LoopIntersectionStation> availableStations = intersec.LoopStations.Where
                            (s => (s.LType == LoopType.SplitterLoop && s.LoopIdx == idLpSplitter));
                        if (availableStations.Any())
                            sts.AddRange(availableStations);
                    }
                    stationsSplittersByLoop.Add(sts);
                }
                // lists are not sorted! (by intention)



                /* --- DETERMINE CONNECTIONS BETWEEN STATIONS ----------------------------------- */
                // We want to know each station's predecessor and successor station on each loop
                // We want to know the intersection angle on each station node

                foreach (List<LoopIntersectionStation> stations in stationsFaceByLoop)
                    stations.Sort();
                // Sorting with CompareTo puts each loop's stations in walking order, which the
                // linking below needs so that successor means next along the loop.
                foreach (List<LoopIntersectionStation> stations in stationsSplittersByLoop)
                    stations.Sort();


                // Mark predecessor and successor for each intersection station on each loop
                // if first and last on a loop are the same intersection, set their predecessor and successor respectively
                foreach (List<LoopIntersectionStation> stations in stationsFaceByLoop)
                {
                    if (!stations.Any())
                        continue;

                    // Face loops are closed, so the chain is cyclic: starting former at the last
                    // station links last to first, and a loop with a single station becomes its
                    // own successor and predecessor.
                    LoopIntersectionStation former = stations.Last();
                    foreach (LoopIntersectionStation current in stations)
                    {
                        if (former != null)
                        {
                            former.Successor = current;
                            current.Predecessor = former;
                        }
                        former = current;
                    }
                }

                int idxLpSplit = 0;
                foreach (List<LoopIntersectionStation> stations in stationsSplittersByLoop)
                {
                    CurveLoop loop = splitLoops[idxLpSplit++];
                    if (!stations.Any())
                        continue;

                    // An open splitter starts with no former, so its first station gets no
                    // predecessor and its last no successor; a closed splitter is linked
                    // cyclically like a face loop.
                    LoopIntersectionStation former = (loop.IsOpen() ? null : stations.Last());
                    foreach (LoopIntersectionStation current in stations)
                    {
                        if (former != null)
                        {
                            // A link is made only where the matching tangent exists, so a
                            // traversal never leaves a station in a direction it has no tangent
                            // for.
                            if (former.TangentAscending != null)
                                former.Successor = current;
                            if (current.TangentDescending != null)
                                current.Predecessor = former;
                        }

                        former = current;
                    }
                }
                // This should guarantee all open splitters marked as connected, but without any endings
                // similarly, all splitters that are kinks are marked connected only to their other loop neighbors

                idxLpFace = 0;
                foreach (List<LoopIntersectionStation> stations in stationsFaceByLoop)
                {
                    // The flag choice depends on the loop's winding about the plane normal: a
                    // counterclockwise outer loop and a clockwise inner loop give true.
                    bool alreadyCCW = ((idxLpFace == 0) ? OuterLoop.IsCounterclockwise(BasePlane.Normal)
                                                        : (!InnerLoops[idxLpFace - 1].IsCounterclockwise(BasePlane.Normal)));
                    // Two of the four start options at each face station are blocked up front,
                    // leaving one ascending and one descending traversal per station; createLoop
                    // also discards any loop made only of face-loop segments.
                    foreach (LoopIntersectionStation station in stations)
                    {
                        if (alreadyCCW)
                        {
                            station.VisitedAscendingCW = true;
                            station.VisitedDescendingCCW = true;
                        }
                        else
                        {
                            station.VisitedAscendingCCW = true;
                            station.VisitedDescendingCW = true;
                        }
                    }

                    idxLpFace++;
                }



                /* --- TRAVERSE GRAPH ----------------------------------------------------------- */
                // Start with outer loop to ensure it is really the outer loop

                Queue<LoopIntersectionStation> visitsLoopFace_Outer = new Queue<LoopIntersectionStation>();
                // stationsFaceByLoop holds the outer loop's list first in every case, even when
                // that list is empty.
                foreach (LoopIntersectionStation st in stationsFaceByLoop.First())
                    visitsLoopFace_Outer.Enqueue(st);

                Queue<LoopIntersectionStation> visitsLoopFace_Inner = new Queue<LoopIntersectionStation>();
                for (int idxLoop = 1; idxLoop < stationsFaceByLoop.Count; idxLoop++)
                    foreach (LoopIntersectionStation st in stationsFaceByLoop[idxLoop])
                        visitsLoopFace_Inner.Enqueue(st);

                Queue<LoopIntersectionStation> visitsLoopSplit = new Queue<LoopIntersectionStation>();
                foreach (List<LoopIntersectionStation> stations in stationsSplittersByLoop)
                    foreach (LoopIntersectionStation st in stations)
                        visitsLoopSplit.Enqueue(st);

                
                // Create new faces starting from the stations on the outer loop
                while (visitsLoopFace_Outer.Any())
                {
                    // Each loop traced from an outer-loop station becomes its own face, with holes
                    // attached later.
                    LoopIntersectionStation innerLoopStation = visitsLoopFace_Outer.Dequeue();
                    List<CurveLoop> newLoops = visitStation(innerLoopStation, splitLoops);
                    foreach (CurveLoop newLoop in newLoops)
                        newFaces.Add(createFace(newLoop, BasePlane));
                }

                // Create at least a copy of the outer loop as new face if no new faces were created
                if (!newFaces.Any())
                    newFaces.Add(createFace(this.OuterLoop, BasePlane));


                // Inner loops without intersections are kept as inner loops for the new faces
                List<CurveLoop> innerLoopsAll = new List<CurveLoop>();
                // Index idx of stationsFaceByLoop maps to InnerLoops[idx - 1]; holes no splitter
                // touches are carried over unchanged.
                for (int idx = 1; idx < stationsFaceByLoop.Count; idx++)
                {
                    if (!stationsFaceByLoop[idx].Any())
                        innerLoopsAll.Add(this.InnerLoops[idx - 1]);
                }

                if (visitsLoopFace_Inner.Any())
                {
                    // Hole stations are visited after the outer ones, so edges already used by
                    // outer traversals are skipped through the shared visited flags.
                    while (visitsLoopFace_Inner.Any())
                    {
                        LoopIntersectionStation innerLoopStation = visitsLoopFace_Inner.Dequeue();
                        List<CurveLoop> newLoops = visitStation(innerLoopStation, splitLoops);

                        if (newLoops.Any())
                        {
                            // select correct outer and correct inner
                            CurveLoop newOuterLoop = newLoops.First();

                            // With two traced loops, calcArea orders the pair; one becomes the new
                            // face's outer loop and the other joins innerLoopsAll for
                            // distribution.
                            if (newLoops.Count == 2)
                            {
                                CurveLoop newInnerLoop = newLoops.Last();

                                double areaTry1 = calcArea(newOuterLoop, BasePlane.Normal);
                                double areaTry2 = calcArea(newInnerLoop, BasePlane.Normal);

                                if (areaTry1 > areaTry2)
                                {
                                    newOuterLoop = newLoops.Last();
                                    newInnerLoop = newLoops.First();
                                }

                                innerLoopsAll.Add(newInnerLoop);
                            }

                            // create face
                            newFaces.Add(createFace(newOuterLoop, BasePlane));
                        }
                    }
                }


                // Collects loops traced from splitter stations plus closed splitters lying wholly
                // inside the face; classifyLoops later sorts them into new outer loops and holes.
                List<CurveLoop> isolatedLoops = new List<CurveLoop>();

                // Execute similar loop process with splitter loops
                // iterate through intersections on splitter lines
                while (visitsLoopSplit.Any())
                {
                    LoopIntersectionStation innerLoopStation = visitsLoopSplit.Dequeue();
                    List<CurveLoop> newLoops = visitStation(innerLoopStation, splitLoops);

                    isolatedLoops.AddRange(newLoops);
                }


                // Find closed isolated splitter lines not connected to face (but may be nested in hole, or be one)
                for (int idx = 0; idx < splitLoops.Count; idx++)
                {
                    CurveLoop loopCheck = splitLoops[idx];
                    // Only closed splitters with no station are checked here, as every other
                    // splitter was handled by the traversal above.
                    if (stationsSplittersByLoop[idx].Any() || loopCheck.IsOpen())
                        continue;

                    // Use centroid of loop as test point
                    XYZ testPt = calcCentroid(LoadDivisionUtilities.CalcTesselationPoints(loopCheck));

                    // The test point is the mean of tessellation points, and the splitter is kept
                    // only if that point lies in the face material, not on an edge or inside a
                    // hole.
                    isPointInFace(testPt, this, out bool inFace, out bool onEdge, out int idxLoop);

                    if (inFace)
                    {
                        // Adding the loop twice lets classifyLoops pair it with itself: with equal
                        // area within MIN_LENGTH and its centroid inside, one copy contains the
                        // other, so one copy becomes a hole and the other the outer loop of a new
                        // face.
                        isolatedLoops.Add(loopCheck);
                        isolatedLoops.Add(loopCheck);
                    }
                }


                // Final sorting, of loops into outer or inner
                classifyLoops(isolatedLoops, BasePlane, out List<CurveLoop> newOuterLoops, out List<CurveLoop> newInnerLoops);
                
                // Every new outer loop from splitter traversal becomes a face before holes from
                // all sources are handed out.
                foreach (CurveLoop newOuterLoop in newOuterLoops)
                    newFaces.Add(createFace(newOuterLoop, BasePlane));

                foreach (CurveLoop newInnerLoop in newInnerLoops)
                    innerLoopsAll.Add(newInnerLoop);

                // Runs last because it needs the full set of new faces to pick, for each hole, the
                // smallest face enclosing it.
                distributeInnerLoops(newFaces, innerLoopsAll, BasePlane);
            }
            catch (Exception)
            {
                // Any exception during the split yields null rather than an empty list, so callers
                // can tell failure from an invalid face.
                newFaces = null;
                return newFaces;
            }

            return newFaces;
        }



        /*--PRIVATE----------------------------------------------------------------------------*/
        /* --- VISIT INTERSECTION STATION ---------------------------------------------------- */
        private List<CurveLoop> visitStation(LoopIntersectionStation station, List<CurveLoop> splitter)
        {
            // Tries a traversal for each still unflagged combination of direction and turn rule;
            // the checks run one after another, so flags set by an earlier createLoop call can
            // skip a later combination at the same station. Failed traversals return null and are
            // filtered out.
            List<CurveLoop> newLoops = new List<CurveLoop>();

            if (!station.VisitedAscendingCCW)
                newLoops.Add(createLoop(station, true, true, splitter));
            if (!station.VisitedAscendingCW)
                newLoops.Add(createLoop(station, false, true, splitter));
            if (!station.VisitedDescendingCCW)
                newLoops.Add(createLoop(station, true, false, splitter));
            if (!station.VisitedDescendingCW)
                newLoops.Add(createLoop(station, false, false, splitter));

            return newLoops.Where(lp => lp != null).ToList();
        }


        /* --- CREATE NEW LOOP THROUGH LOOP INTERSECTIONS ------------------------------------ */
        // Traverses the possible path from intersection STATION,
        // following ASCENDING or DESCENDING directions along
        // COUNTERCLOCKWISE (ascending) or CLOCKWISE (descending) path
        //
        // results in creation of new loop, according to particular loop
        private CurveLoop createLoop(LoopIntersectionStation station, bool isCCW, bool isAscending,
                                     List<CurveLoop> splitter)
        {
            // Create new loop from given start direction and loop direction, following next neighbor
            // until start direction is reached again, appending loops together (in correct order)
            // find the next neighbor on closest path, that still follows same loop direction
            LoopIntersectionStation currentStation = station;
            // Walk state: the station reached and whether it is left ascending;
            // passageStationsOrder records each (station, direction) pair in the order left,
            // compared through the station's Equals.
            bool currentAscending = isAscending; 
            List<(LoopIntersectionStation, bool)> passageStationsOrder = new List<(LoopIntersectionStation, bool)>();

            bool passageCompleted = false;
            while (true)
            {
                // Stop execution the moment no further neighbor is available
                if (currentStation == null ||
                    (currentAscending && currentStation.Successor == null) ||
                    (!currentAscending && currentStation.Predecessor == null))
                {
                    // A dead end, such as the end of an open splitter, means no closed loop exists
                    // from this start.
                    return null;
                }

                // if passage is closed, passage is closed and we break the loop
                if (passageStationsOrder.Contains((currentStation, currentAscending)))
                {
                    // Returning to a recorded (station, direction) pair closes the cycle; that
                    // pair may lie after the start when the walk entered the cycle through a tail.
                    passageCompleted = true;
                    break;
                }

                // determine if intersections was fully used in one direction already
                if ((isCCW && currentAscending && currentStation.VisitedAscendingCCW) ||
                    (isCCW && (!currentAscending) && currentStation.VisitedDescendingCCW) ||
                    (!isCCW && currentAscending && currentStation.VisitedAscendingCW) ||
                    (!isCCW && (!currentAscending) && currentStation.VisitedDescendingCW))
                {
                    // Meeting an edge already used under this turn rule stops the walk without
                    // completion, so the call returns null rather than trace a region twice.
                    break;
                }

                passageStationsOrder.Add((currentStation, currentAscending));

                // determine relative neighbor along loop
                LoopIntersectionStation connector = currentStation;
                // neighbor is not null here because the dead-end test above checked the link in
                // this direction.
                LoopIntersectionStation neighbor = (currentAscending ? connector.Successor : connector.Predecessor);

                // set and determine merger of direction and connection
                if (isCCW && currentAscending)
                {
                    // Marking the neighbor's reverse direction under the opposite turn rule treats
                    // walking the same edge backwards with the other rule as the same traversal,
                    // so it is not started again from there.
                    connector.VisitedAscendingCCW = true;
                    neighbor.VisitedDescendingCW = true;
                }
                if (isCCW && (!currentAscending))
                {
                    connector.VisitedDescendingCCW = true;
                    neighbor.VisitedAscendingCW = true;
                }
                if (!isCCW && currentAscending)
                {
                    connector.VisitedAscendingCW = true;
                    neighbor.VisitedDescendingCCW = true;
                }
                if (!isCCW && (!currentAscending))
                {
                    connector.VisitedDescendingCW = true;
                    neighbor.VisitedAscendingCCW = true;
                }

                // determine next station
                getNextStationAndDirection(neighbor, currentAscending, isCCW, out LoopIntersectionStation nextStation, out bool nextAscending);
                // The neighbor is the point just reached; the loop and direction to leave it by
                // are chosen there among all loops meeting at that point.
                currentStation = nextStation;
                currentAscending = nextAscending;
            }

            // A walk stopped by a used edge yields no loop.
            if (!passageCompleted)
                return null;

            // Ignore empty paths
            if (!passageStationsOrder.Any())
                return null;


            // append Curve loops together to a new loop
            CurveLoop appendedLoop = new CurveLoop();
            bool firstLoop = true;
            bool onOuter = true;

            foreach ((LoopIntersectionStation, bool) visits in passageStationsOrder)
            {
                // Entries before the first occurrence of the closing pair form a lead-in tail and
                // are skipped; e.g. a passage A, B, C that ends on reaching B again appends only
                // the segments leaving B and C.
                if (firstLoop && visits.Item1.Equals(currentStation) && visits.Item2 == currentAscending)
                    firstLoop = false;

                if (!firstLoop)
                {
                    LoopIntersectionStation from = visits.Item1;
                    LoopIntersectionStation to = (visits.Item2 ? from.Successor : from.Predecessor);

                    // onOuter stays true only when every segment runs along face loops; such a
                    // loop repeats existing boundary and is dropped below.
                    if (from.LType != LoopType.FaceLoop)
                        onOuter = false;

                    // Face LoopIdx 0 is OuterLoop and i is InnerLoops[i - 1], while splitter
                    // LoopIdx indexes the splitter list directly.
                    CurveLoop source = from.LType == LoopType.FaceLoop
                        ? (from.LoopIdx == 0 ? OuterLoop : InnerLoops[from.LoopIdx - 1])
                        : splitter[from.LoopIdx];

                    try
                    {
                        // Appends the piece of the source loop between the two stations' curve
                        // positions, in the walking direction given by visits.Item2.
                        LoadDivisionUtilities.AppendLoop(appendedLoop, source,
                                                        from.CurveIdx, from.CurveParameter,
                                                        to.CurveIdx, to.CurveParameter, visits.Item2);
                    }
                    catch (Exception)
                    {
                        // Assume failure, return empty loop
                        return null;
                    }
                }
            }

            if (onOuter)
                return null;

            // Only return if Loop is closed, else return null for fail
            if (appendedLoop.IsOpen())
                return null;

            // Only closed loops containing at least one splitter segment reach this return.
            return appendedLoop;
        }


        /* --- DETERMINE NEXT INTERSECTION IN SPECIFIC DIRECTION ----------------------------- */
        // For the specific station, select the new next station, which follows the tightest
        // angle between the given starting tangent and the possible tangents of each station.
        //
        // Which tangent is selected, is determined by the "isAscending" flag, describing the
        // original curve, to which the given station belongs to. But makes sure to always return
        // a new valid station on a given loop. The next loop is determined by the flag "isCCW"
        private void getNextStationAndDirection(LoopIntersectionStation station,
                                                bool isAscending, bool isCCW,
                                                out LoopIntersectionStation nextStation,
                                                out bool nextAscending)
        {
            // Negating the tangent that points back along the arrival edge gives the arrival
            // heading; e.g. arriving ascending on a line along +X, TangentDescending is -X and
            // start is +X.
            XYZ start = (isAscending ? station.TangentDescending.Negate() : station.TangentAscending.Negate());

            List<(double, LoopIntersectionStation, bool)> possibilities = new List<(double, LoopIntersectionStation, bool)>();
            // Candidates are every linked outgoing direction of every station at the same point,
            // including the arrival loop itself, so the walk may continue straight on or switch
            // loops.
            foreach (LoopIntersectionStation foundStation in station.Intersection.LoopStations)
            {
                if (foundStation.TangentAscending != null && foundStation.Successor != null)
                {
                    // AngleOnPlaneTo gives the counterclockwise angle about the normal in [0, 2π);
                    // angles above π are shifted into (-π, 0), so positive values are left turns
                    // and negative values right turns, and an angle of π, reversing onto the
                    // arrival edge, is excluded.
                    double angle = start.AngleOnPlaneTo(foundStation.TangentAscending, BasePlane.Normal);
                    if (Math.Abs(Math.Abs(angle) - Math.PI) > MIN_LENGTH)
                    {
                        if (angle > Math.PI)
                            angle -= (2.0 * Math.PI);
                        possibilities.Add((angle, foundStation, true));
                    }
                }

                if (foundStation.TangentDescending != null && foundStation.Predecessor != null)
                {
                    double angle = start.AngleOnPlaneTo(foundStation.TangentDescending, BasePlane.Normal);
                    if (Math.Abs(Math.Abs(angle) - Math.PI) > MIN_LENGTH)
                    {
                        if (angle > Math.PI)
                            angle -= (2.0 * Math.PI);
                        possibilities.Add((angle, foundStation, false));
                    }
                }
            }

            if (!possibilities.Any())
            {
                // No exit gives a null station, which createLoop treats as a dead end.
                nextStation = null;
                nextAscending = false;
                return;
            }

            // After sorting by angle, CW takes the smallest value (sharpest right) and CCW the
            // largest (sharpest left); e.g. arriving along +X with exits +Y (π/2), +X (0) and -Y
            // (-π/2), CCW picks +Y and CW picks -Y.
            possibilities.Sort((x, y) => x.Item1.CompareTo(y.Item1));
            (double, LoopIntersectionStation, bool) next = possibilities.First();

            if (isCCW)
                next = possibilities.Last();

            nextStation = next.Item2;
            nextAscending = next.Item3;
        }


        /* --- DETERMINE INTERSECTION BETWEEN LINE AND LOOP ---------------------------------- */
        private static void calcIntersection(Face face,
                                             CurveLoop loop0, LoopType typeLp0, int idxLp0,
                                             CurveLoop loop1, LoopType typeLp1, int idxLp1,
                                             Autodesk.Revit.DB.Plane plane,
                                             List<LoopIntersection> allIntersections)
        {
            // End tangents are computed once per loop and passed on, so insertIntersection can
            // give vertex stations the directions of the adjacent curves.
            List<(XYZ, XYZ)> tangentsLp0 = calcEndTangents(loop0);
            List<(XYZ, XYZ)> tangentsLp1 = calcEndTangents(loop1);

            int idxCrv0 = 0;
            foreach (Curve crv0 in loop0)
            {
                // idxCrv0 and idxCrv1 count curves in loop iteration order and become the
                // stations' CurveIdx values.
                int idxCrv1 = 0;
                foreach (Curve crv1 in loop1)
                {
                    // find all intersections between line and loop
                    IntersectionResultArray retArray = null;
                    try
                    {
                        // Failures of Curve.Intersect are swallowed and treated as no intersection
                        // for that pair of curves.
                        crv0.Intersect(crv1, out retArray);
                    }
                    catch (Exception) { }


                    // merge all results into the corrent collection
                    if (retArray != null)
                    {
                        foreach (IntersectionResult result in retArray)
                        {
                            // U is read as the parameter on crv0 and V as the parameter on crv1,
                            // each in its curve's own parameter range.
                            double paramCrv0 = result.UVPoint.U;
                            double paramCrv1 = result.UVPoint.V;
                            XYZ resPoint = result.XYZPoint;

                            insertIntersection(face,
                                               loop0, typeLp0, idxLp0,
                                               loop1, typeLp1, idxLp1,
                                               crv0, crv1,
                                               idxCrv0, paramCrv0,
                                               idxCrv1, paramCrv1,
                                               resPoint, allIntersections,
                                               tangentsLp0, tangentsLp1, plane);
                        }
                    }

                    // go to next line in other loop
                    idxCrv1++;
                }

                // go to next line in current loop
                idxCrv0++;
            }
        }


        /* --- INSERT INTERSECTION TO LOOP INTERSECTION COLLECTION --------------------------- */
        private static void insertIntersection(Face face,
                                               CurveLoop loop0, LoopType typeLp0, int idxLp0,
                                               CurveLoop loop1, LoopType typeLp1, int idxLp1,
                                               Curve curve0, Curve curve1,
                                               int idxCrv0, double paramCrv0,
                                               int idxCrv1, double paramCrv1,
                                               XYZ point, List<LoopIntersection> allIntersections,
                                               List<(XYZ, XYZ)> tangentsLp0, List<(XYZ, XYZ)> tangentsLp1, Autodesk.Revit.DB.Plane plane)
        {
            // Intersections between splitters are only kept inside the face
            if (typeLp0 == LoopType.SplitterLoop && typeLp1 == LoopType.SplitterLoop)
            {
                // Splitter crossings on a face edge, inside a hole or outside the face are
                // dropped, since isPointInFace reports inFace only for points in the face
                // material.
                isPointInFace(point, face, out bool inFace, out bool onEdge, out int idxLoop);
                if (!inFace)
                    return;
            }

            // Away from curve ends the ascending tangent is the curve derivative and the
            // descending one is its reverse.
            XYZ ascend0 = (curve0.ComputeDerivatives(paramCrv0, false)).BasisX.Normalize();
            XYZ descend0 = ascend0.Negate();
            // At a curve's start the backward direction is the previous curve's reversed end
            // tangent, taken from the last entry for curve 0 of a closed loop; the first curve of
            // an open loop keeps the reversed derivative.
            if (curve0.IsBound && Math.Abs(paramCrv0 - curve0.GetEndParameter(0)) < MIN_LENGTH)
            {
                descend0 = (idxCrv0 == 0 ? (loop0.IsOpen() ? descend0 : tangentsLp0.Last().Item1)
                                     : tangentsLp0[idxCrv0].Item1);
            }
            // At a curve's end the forward direction is the next curve's start tangent, wrapping
            // to curve 0 on a closed loop; e.g. at the corner after a +X edge followed by a +Y
            // edge, ascend becomes +Y and descend stays -X.
            if (curve0.IsBound && Math.Abs(paramCrv0 - curve0.GetEndParameter(1)) < MIN_LENGTH)
            {
                ascend0 = (idxCrv0 == (loop0.NumberOfCurves() - 1) ? (loop0.IsOpen() ? ascend0 : tangentsLp0.First().Item2)
                                     : tangentsLp0[idxCrv0 + 1].Item2);
            }

            XYZ ascend1 = curve1.ComputeDerivatives(paramCrv1, false).BasisX.Normalize();
            XYZ descend1 = ascend1.Negate();
            if (curve1.IsBound && Math.Abs(paramCrv1 - curve1.GetEndParameter(0)) < MIN_LENGTH)
            {
                descend1 = (idxCrv1 == 0 ? (loop1.IsOpen() ? descend1 : tangentsLp1.Last().Item1)
                                     : tangentsLp1[idxCrv1].Item1);
            }
            if (curve1.IsBound && Math.Abs(paramCrv1 - curve1.GetEndParameter(1)) < MIN_LENGTH)
            {
                ascend1 = (idxCrv1 == (loop1.NumberOfCurves() - 1) ? (loop1.IsOpen() ? ascend1 : tangentsLp1.First().Item2)
                                     : tangentsLp1[idxCrv1 + 1].Item2);
            }


            // if start or end points are used in collisions
            // this needs to be visited from each other curve
            if (typeLp0 == LoopType.FaceLoop)
            {
                // Angles are measured counterclockwise from the face loop's backward direction,
                // and values within MIN_LENGTH of 2π are snapped to 0.
                double angleAD_t0 = descend0.AngleOnPlaneTo(ascend0, plane.Normal);
                if (Math.Abs(angleAD_t0 - (2.0 * Math.PI)) < MIN_LENGTH)
                    angleAD_t0 = 0.0;
                double angleA1_t0 = 0.0;
                if (ascend1 != null)
                {
                    angleA1_t0 = descend0.AngleOnPlaneTo(ascend1, plane.Normal);
                    if (Math.Abs(angleA1_t0 - (2.0 * Math.PI)) < MIN_LENGTH)
                        angleA1_t0 = 0.0;
                }
                double angleD1_t0 = 0.0;
                if (descend1 != null)
                {
                    angleD1_t0 = descend0.AngleOnPlaneTo(descend1, plane.Normal);
                    if (Math.Abs(angleD1_t0 - (2.0 * Math.PI)) < MIN_LENGTH)
                        angleD1_t0 = 0.0;
                }


                // For a counterclockwise outer loop or a clockwise hole the angles are mirrored to
                // 2π minus the angle, so the sector from descend0 to ascend0 is swept in the other
                // rotational sense.
                if ((idxLp0 == 0 && loop0.IsCounterclockwise(plane.Normal)) ||
                    (idxLp0 > 0 && (!loop0.IsCounterclockwise(plane.Normal))))
                {
                    angleAD_t0 = (2.0 * Math.PI) - angleAD_t0;
                    if (Math.Abs(angleAD_t0 - (2.0 * Math.PI)) < MIN_LENGTH)
                        angleAD_t0 = 0.0;
                    angleA1_t0 = (2.0 * Math.PI) - angleA1_t0;
                    if (Math.Abs(angleA1_t0 - (2.0 * Math.PI)) < MIN_LENGTH)
                        angleA1_t0 = 0.0;
                    angleD1_t0 = (2.0 * Math.PI) - angleD1_t0;
                    if (Math.Abs(angleD1_t0 - (2.0 * Math.PI)) < MIN_LENGTH)
                        angleD1_t0 = 0.0;
                }


                // Only keep the intersection, if a tangent of the other loop points into the face interior
                bool continues = true;
                // A tangent of the other loop must lie strictly inside the sector from descend0 to
                // ascend0; e.g. on a +X edge of a counterclockwise outer loop with normal +Z,
                // angleAD is π, a splitter heading +Y gives 3π/2 mirrored to π/2 and keeps the
                // point, while -Y gives 3π/2 after mirroring and does not count.
                if ((descend1 != null && angleD1_t0 > MIN_LENGTH && angleD1_t0 < angleAD_t0 - MIN_LENGTH) ||
                    (ascend1 != null && angleA1_t0 > MIN_LENGTH && angleA1_t0 < angleAD_t0 - MIN_LENGTH))
                {
                    continues = false;
                }


                // A splitter whose tangents both lie outside the sector, or along the face loop's
                // own directions, records nothing here.
                if (continues)
                    return;
            }


            // must expand beyond conflicting points: Test first here
            // when intersection is at end point of curve 0, then descend index to next curve in loop 0
            // when intersection is at end point of curve 1, then descend index to next curve in loop 1
            int idxFinCrv0 = idxCrv0;
            double paramFinCrv0 = paramCrv0;
            int idxFinCrv1 = idxCrv1;
            double paramFinCrv1 = paramCrv1;

            // A point at a curve's end is re-expressed as the start of the next curve, or of curve
            // 0 after the last curve of a closed loop, so the vertex reported by both adjacent
            // curves yields one station under Equals; an open loop's final end keeps its position.
            if ((curve0.IsBound && Math.Abs(paramCrv0 - curve0.GetEndParameter(1)) < MIN_LENGTH) ||
                (!curve0.IsBound && Math.Abs(paramCrv0 - curve0.Period) < MIN_LENGTH))
            {
                int newIdx = ((idxCrv0 + 1 < loop0.NumberOfCurves()) ? (idxCrv0 + 1) : (loop0.IsOpen() ? -1 : 0));
                if (newIdx != -1)
                {
                    idxFinCrv0 = newIdx;
                    Curve newCrv0 = loop0.ElementAt(idxFinCrv0);
                    paramFinCrv0 = (newCrv0.IsBound ? newCrv0.GetEndParameter(0) : 0.0);
                }
            }

            if ((curve1.IsBound && Math.Abs(paramCrv1 - curve1.GetEndParameter(1)) < MIN_LENGTH) ||
                (!curve1.IsBound && Math.Abs(paramCrv1 - curve1.Period) < MIN_LENGTH))
            {
                int newIdx = ((idxCrv1 + 1 < loop1.NumberOfCurves()) ? (idxCrv1 + 1) : (loop1.IsOpen() ? -1 : 0));
                if (newIdx != -1)
                {
                    idxFinCrv1 = newIdx;
                    Curve newCrv1 = loop1.ElementAt(idxFinCrv1);
                    paramFinCrv1 = (newCrv1.IsBound ? newCrv1.GetEndParameter(0) : 0.0);
                }
            }


            // if point already contained
            // add both curves to existing intersection list item
            // else create a new intersections point list item
            IEnumerable<LoopIntersection> plr = allIntersections.Where(i => i.Point.DistanceTo(point) < MIN_LENGTH);
            // Points within MIN_LENGTH of an existing intersection share it, with the first match
            // taken.
            LoopIntersection ppr = (plr.Any() ? plr.First() : null);
            if (ppr == null)
            {
                ppr = new LoopIntersection();
                ppr.Point = point;
                allIntersections.Add(ppr);
            }

            List<LoopIntersectionStation> stations = ppr.LoopStations;


            // Each of the two loops gets a station at the shared point, carrying the shifted curve
            // index and parameter but the tangents computed before the shift.
            LoopIntersectionStation station0 = new LoopIntersectionStation
            {
                LType = typeLp0,
                LoopIdx = idxLp0,
                CurveIdx = idxFinCrv0,
                CurveParameter = paramFinCrv0,
                TangentAscending = ascend0,
                TangentDescending = descend0,
                Intersection = ppr
            };


            LoopIntersectionStation station1 = new LoopIntersectionStation
            {
                LType = typeLp1,
                LoopIdx = idxLp1,
                CurveIdx = idxFinCrv1,
                CurveParameter = paramFinCrv1,
                TangentAscending = ascend1,
                TangentDescending = descend1,
                Intersection = ppr
            };

            // Contains uses the overridden Equals, so a vertex already stored from the
            // neighbouring curve is not added again.
            if (!stations.Contains(station0))
                stations.Add(station0);

            if (!stations.Contains(station1))
                stations.Add(station1);
        }


        /* --- CLASSIFY GIVEN LOOPS AS OUTER OR INNER ---------------------------------------- */
        private static void classifyLoops(List<CurveLoop> loops,
                                          Autodesk.Revit.DB.Plane plane,
                                          out List<CurveLoop> newOuterLoops,
                                          out List<CurveLoop> newInnerLoops)
        {
            // A loop that encloses the centroid of any loop no larger than itself becomes a hole,
            // and the loops it encloses become outer loops; loops in neither relation are outer
            // loops too.
            List<CurveLoop> outerLoops = new List<CurveLoop>();
            List<CurveLoop> innerLoops = new List<CurveLoop>();

            /* --- DETERMINE AREA OF ALL LOOPS --------------------------------------------- */
            Dictionary<int, (CurveLoop, XYZ, double, List<XYZ>)> pointsAreaAndID = new Dictionary<int, (CurveLoop, XYZ, double, List<XYZ>)>();

            int loopID = 0;
            foreach (CurveLoop loop in loops)
            {
                List<XYZ> pts = LoadDivisionUtilities.CalcTesselationPoints(loop);
                XYZ centroid = calcCentroid(pts);
                double area = calcArea(pts, plane.Normal);
                
                pointsAreaAndID.Add(loopID++, (loop, centroid, area, pts));
            }

            // Working copy of the keys still to classify; the full dictionary stays intact so each
            // loop is compared with all others, including ones already handled.
            Dictionary<int, (CurveLoop, XYZ, double, List<XYZ>)> pointsAreaAndIDRemaining = new Dictionary<int, (CurveLoop, XYZ, double, List<XYZ>)>();
            foreach (KeyValuePair<int, (CurveLoop, XYZ, double, List<XYZ>)> pairAreaAndID in pointsAreaAndID)
            {
                pointsAreaAndIDRemaining.Add(pairAreaAndID.Key, pairAreaAndID.Value);
            }


            /* --- ASSIGN TO OUTER AND INNER ----------------------------------------------- */
            Dictionary<int, CurveLoop> outerLoopsTemp = new Dictionary<int, CurveLoop>();

            while (pointsAreaAndIDRemaining.Any())
            {
                // Get first entry from remaining lists
                KeyValuePair<int, (CurveLoop,XYZ,double,List<XYZ>)> pairIdPtsArea = pointsAreaAndIDRemaining.First();
                pointsAreaAndIDRemaining.Remove(pairIdPtsArea.Key);

                Dictionary<int, CurveLoop> containsOtherLoops = new Dictionary<int, CurveLoop>();

                // Compare area to all other loops
                foreach (KeyValuePair<int, (CurveLoop, XYZ, double, List<XYZ>)> pairTestIdPtsArea in pointsAreaAndID)
                {
                    if (pairIdPtsArea.Key == pairTestIdPtsArea.Key)
                        continue;
                    
                    // if area is bigger: Test if it contains at least the one other point, of each other loop
                    if (pairIdPtsArea.Value.Item3 + MIN_LENGTH > pairTestIdPtsArea.Value.Item3 &&
                         CurveGeometryHelper.isPointInPlanarRegion(pairTestIdPtsArea.Value.Item2,
                                         pairIdPtsArea.Value.Item4.ToList(), plane.Normal, MIN_LENGTH))
                    {
                        containsOtherLoops.Add(pairTestIdPtsArea.Key, pairTestIdPtsArea.Value.Item1);
                    }
                }

                // if loop does not contains any loop: outer loop
                if (!containsOtherLoops.Any())
                {
                    // Kept in a temporary map because a later loop may still turn out to enclose
                    // this one.
                    outerLoopsTemp.Add(pairIdPtsArea.Key, pairIdPtsArea.Value.Item1);
                }

                // if loop contains at least one other loop: inner loop
                else
                {
                    // An enclosing loop becomes a hole, and each loop it encloses moves to
                    // outerLoops at once and leaves outerLoopsTemp and the remaining keys, so it
                    // is not classified again.
                    innerLoops.Add(pairIdPtsArea.Value.Item1);

                    //This is now the OuterID, and its ContainsIDs are the InnerIDs
                    foreach (KeyValuePair<int, CurveLoop> pairTestIdForLoop in containsOtherLoops)
                    {
                        // remove them from remaining ids
                        if (pointsAreaAndIDRemaining.ContainsKey(pairTestIdForLoop.Key))
                            pointsAreaAndIDRemaining.Remove(pairTestIdForLoop.Key);

                        // remove them from outer or load order
                        if (outerLoopsTemp.ContainsKey(pairTestIdForLoop.Key))
                            outerLoopsTemp.Remove(pairTestIdForLoop.Key);

                        // add them as outer loops
                        outerLoops.Add(pairTestIdForLoop.Value);
                    }
                }
            }

            // Loops that neither enclosed another loop nor were enclosed are added as outer loops
            // here.
            foreach (KeyValuePair<int, CurveLoop> pairIdForLoop in outerLoopsTemp)
                outerLoops.Add(pairIdForLoop.Value);
            

            newOuterLoops = outerLoops;
            newInnerLoops = innerLoops;
        }


        /* --- DISTRIBUTE INNER LOOPS TO OUTER LOOPS: GIVEN INDIVIDUAL UNSORTED LOOPS -------- */
        private static void distributeInnerLoops(List<Face> faces,
                                                 List<CurveLoop> innerLoops,
                                                 Autodesk.Revit.DB.Plane plane)
        {
            // Each face's area and tessellated outer boundary are computed once, so holes added
            // during this pass do not change them.
            List<(Face, double, List<XYZ>)> facesByArea = new List<(Face, double, List<XYZ>)>();

            foreach (Face fc in faces)
            {
                List<XYZ> pts = LoadDivisionUtilities.CalcTesselationPoints(fc.OuterLoop);
                double area = calcArea(pts, plane.Normal);

                facesByArea.Add((fc, area, pts));
            }

            List<(CurveLoop, double, XYZ)> innerLoopsByArea = new List<(CurveLoop, double, XYZ)>();

            foreach (CurveLoop lp in innerLoops)
            {
                List<XYZ> pts = LoadDivisionUtilities.CalcTesselationPoints(lp);
                double area = calcArea(pts, plane.Normal);
                XYZ centroid = calcCentroid(pts);

                innerLoopsByArea.Add((lp, area, centroid));
            }


            while (innerLoopsByArea.Any())
            {
                (CurveLoop, double, XYZ) next = innerLoopsByArea.First();
                innerLoopsByArea.RemoveAt(0);

                // find all faces that are bigger in area and have at least one point inside
                List<(Face, double, List<XYZ>)> containsFaces = new List<(Face, double, List<XYZ>)>();
                foreach ((Face, double, List<XYZ>) findFace in facesByArea)
                {
                    // Only faces with strictly larger area qualify, so a hole never lands in a
                    // face of equal area such as a copy of itself; the hole's point-average
                    // centroid must lie inside the face's outer polygon.
                    if (findFace.Item2 > next.Item2 && CurveGeometryHelper.isPointInPlanarRegion(next.Item3, findFace.Item3.ToList(), plane.Normal, MIN_LENGTH))
                        containsFaces.Add(findFace);
                }

                // sort by increasing area, assign to the smallest containing face
                if (containsFaces.Any())
                {
                    if (containsFaces.Count > 1)
                    {
                        // The smallest enclosing face wins; e.g. a hole of area 4 inside faces of
                        // area 50 and 200 goes to the area-50 face. A hole with no enclosing face
                        // is not attached to any face.
                        containsFaces.Sort((x, y) => x.Item2.CompareTo(y.Item2));
                    }
                    Face bottomFace = containsFaces.First().Item1;
                    bottomFace.InnerLoops.Add(next.Item1);
                }
            }
        }



        /* --- CREATE NEW FACE FROM CURVE LOOP ----------------------------------------------- */
        private static Face createFace(CurveLoop outerLoop, Autodesk.Revit.DB.Plane plane)
        {
            // New faces get only an outer loop and share the caller's plane object; holes are
            // added later by distributeInnerLoops.
            return new Face
            {
                BasePlane = plane,
                OuterLoop = outerLoop
            };
        }


        /* --- DETERMINE IF POINT CONTAINED IN FACE ------------------------------------------ */
        private static void isPointInFace(XYZ testPt, Face face,
                                          out bool inFace, out bool onEdge, out int idxLoop)
        {
            // determine on outer loop
            isPointInLoop(testPt, face.OuterLoop, face.BasePlane.Normal, out bool inLoop, out bool onLoop);

            // A point on the outer boundary is reported as on edge rather than in face, with
            // idxLoop 0; points outside also get idxLoop 0.
            if (onLoop)
            {
                inFace = false;
                onEdge = true;
                idxLoop = 0;
                return;
            }

            if (!inLoop)
            {
                inFace = false;
                onEdge = false;
                idxLoop = 0;
                return;
            }

            // determine on an edge or inside a hole of inner loop
            int idx = 1;
            // Holes are checked in InnerLoops order and the first one touching or containing the
            // point decides, with idxLoop i meaning InnerLoops[i - 1].
            foreach (CurveLoop innerLoop in face.InnerLoops)
            {
                isPointInLoop(testPt, innerLoop, face.BasePlane.Normal, out bool inInner, out bool onInner);

                if (onInner)
                {
                    inFace = false;
                    onEdge = true;
                    idxLoop = idx;
                    return;
                }

                if (inInner)
                {
                    inFace = false;
                    onEdge = false;
                    idxLoop = idx;
                    return;
                }

                idx++;
            }


            // if none of the above
            // ~ the point is in the face
            inFace = true;
            // idxLoop -1 marks a point inside the face material.
            onEdge = false;
            idxLoop = -1;
        }


        /* --- DETERMINE IF POINT CONTAINED IN SINGLE LOOP ----------------------------------- */
        private static void isPointInLoop(XYZ testPt, CurveLoop loop, XYZ normal,
                                          out bool inLoop, out bool onLoop)
        {
            // determination of "still on" line
            double onDistance = MIN_LENGTH;

            // check if it lies within distance of any curve to test point
            bool credited = false;
            // Closeness to any curve within MIN_LENGTH counts as on the loop and skips the region
            // test, so onLoop and inLoop are never both true.
            foreach (Curve curve in loop)
            {
                if (curve.Distance(testPt) < onDistance)
                {
                    credited = true;
                    break;
                }
            }


            if (credited)
            {
                inLoop = false;
                onLoop = true;
                return;
            }


            // now check point inside region with certain tolerance
            List<XYZ> boundaryPts = LoadDivisionUtilities.CalcTesselationPoints(loop);
            // The region test runs on the tessellated polygon, so for curved edges it follows the
            // tessellation rather than the exact curve.
            inLoop = CurveGeometryHelper.isPointInPlanarRegion(testPt, boundaryPts, normal, onDistance);
            onLoop = false;
        }



        /* --- PRIVATE CALC HELPERS ---------------------------------------------------------- */
        // calculate centroid of list of points
        private static XYZ calcCentroid(List<XYZ> points)
        {
            if (points == null || !points.Any())
                return null;

            // Plain average of the points, not the area centroid; e.g. (0,0,0), (2,0,0), (2,2,0),
            // (0,2,0) give (1,1,0), while densely tessellated arcs pull the result toward
            // themselves. Null or empty input returns null.
            XYZ centroid = new XYZ(0.0, 0.0, 0.0);
            foreach (XYZ pt in points)
                centroid += pt;
            return (1.0 / points.Count) * centroid;
        }


        // Calculate normal of points
        private static XYZ calcNormal(List<XYZ> points)
        {
            // Fewer than three points give a null normal, which in turn makes calcArea return NaN.
            if (points == null || points.Count < 3)
                return null;
            
            return GeometryHelper.calculateSurfaceNormal(points);
        }


        // Calculate area of points
        private static double calcArea(List<XYZ> points, XYZ normal)
        {
            // NaN for too few points or a null normal; otherwise the absolute value, so winding
            // does not matter.
            if (points == null || points.Count < 2 || normal == null)
                return Double.NaN;

            return Math.Abs(GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(points, normal));
        }
        /// <summary>
        /// Tessellates the loop first, so curved edges are measured as polygons.
        /// </summary>
        private static double calcArea(CurveLoop loop, XYZ normal)
        {
            List<XYZ> tessPts = LoadDivisionUtilities.CalcTesselationPoints(loop);
            return calcArea(tessPts, normal);
        }


        //returns descend, ascend tangent normalized for each curve in a loop
        //and null for non-existing tangents
        private static List<(XYZ, XYZ)> calcEndTangents(CurveLoop loop)
        {
            // Returns null for an empty loop or a single unbound curve, which has no ends.
            int numCurves = loop.NumberOfCurves();
            if (numCurves == 0 || (numCurves == 1 && !loop.First().IsBound))
                return null;
            
            // Entry i pairs the reversed end tangent of curve i - 1 with the start tangent of
            // curve i, and one extra entry is added, so for a loop of curves A, B, C, D entry 0 is
            // (null, start of A) and entry 4 is (reversed end of D, null).
            List<(XYZ, XYZ)> retList = new List<(XYZ, XYZ)>();
            Curve prevCurve = null;
            foreach (Curve curve in loop)
            {
                // Parameters 0 and 1 are normalized here, so they mean the curve's start and end
                // whatever its parameter range.
                XYZ tangentAscend = curve.ComputeDerivatives(0.0, true).BasisX.Normalize();
                XYZ tangentDescend = (prevCurve == null ? null : prevCurve.ComputeDerivatives(1.0, true).BasisX.Negate().Normalize());
                
                retList.Add((tangentDescend, tangentAscend));
                
                prevCurve = curve;
            }

            XYZ tangentDescendFinal = (prevCurve == null ? null : prevCurve.ComputeDerivatives(1.0, true).BasisX.Negate().Normalize());
            retList.Add((tangentDescendFinal, null));

            return retList;
        }
    }
}
