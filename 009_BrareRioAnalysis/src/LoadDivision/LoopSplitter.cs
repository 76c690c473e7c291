/*
 * Breaks a self-intersecting curve loop into separate loops that do not cross themselves. Every
 * pair of curves, each curve with itself included, is intersected, and each distinct crossing
 * point becomes a LoopSelfIntersection. Each intersection holds one LoopSelfIntersectionStation
 * for every place, given as curve index and parameter, where the loop passes through that point;
 * the loop's start and end are added as stations too. Stations are linked along the loop through
 * LoopSuccessor and, for each point, to its next pass through IntersectionSuccessor. A repeated
 * walk over these links cuts off each closed lobe with LoadDivisionUtilities.AppendLoop and marks
 * its stations Visited, until nothing is left.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis.LoadDivision
{
    public static class LoopSplitter
    {
        /// <summary>
        /// <para>Takes a closed curve loop which is possibly self intersecting, and returns a list of non self-intersecting closed curve loops.</para>
        /// <para>The sum of the areas of the non self-intersecting closed curve loops should equal the total area of the self-intersecting loop.</para>
        /// </summary>

        public static List<CurveLoop> SplitSelfIntersectingLoop(CurveLoop loop)
        {
            List<CurveLoop> loops = new List<CurveLoop>(); // list with resulting loops
            int loopCount = loop.NumberOfCurves();
            // selfIntersections and intersectionPoints are kept in step: both get an entry at the
            // same moment and Id values count up from 0 in that order, so a point's list index
            // equals its intersection's Id.
            List<LoopSelfIntersection> selfIntersections = new List<LoopSelfIntersection>();
            List<XYZ> intersectionPoints = new List<XYZ>();

            int loopSelfIntersectionId = 0;

            // Only controls whether the neighbour lookups below wrap from the last curve to the
            // first.
            bool isClosed = !loop.IsOpen();

            // find self intersections
            int idx = 0;
            // Visits each unordered pair once, each curve paired with itself included, so a single
            // curve crossing itself is found as well; n curves give n(n+1)/2 Intersect calls.
            foreach (var curve in loop)
            {
                int inner_idx = 0;
                foreach (var innerCurve in loop)
                {
                    if (inner_idx >= idx) 
                    {
                        // Exceptions from Intersect are swallowed; while intersections stays null
                        // the pair adds nothing.
                        IntersectionResultArray intersections = null;
                        try
                        {
                            curve.Intersect(
                            innerCurve,
                            out intersections);
                        }
                        catch (Exception)
                        {
                            //ignore errors, shouldn't occur
                        }
                        

                        if (intersections != null)
                        {
                            foreach (IntersectionResult ir in intersections)
                            {
                                // U is the parameter on curve and V the parameter on innerCurve.
                                var uv = ir.UVPoint;
                                double param1 = uv.U;
                                double param2 = uv.V;
                                var xyzPoint = ir.XYZPoint;

                                var curve1 = curve;
                                var curve2 = innerCurve;
                                int idx1 = idx;
                                int idx2 = inner_idx;
                                double param_1 = param1;
                                double param_2 = param2;
                                
                                // Puts the hits in order so that, for a curve crossing itself,
                                // param_1 holds the smaller parameter; the joint filters and
                                // station checks below compare against this order.
                                if (inner_idx < idx || (idx == inner_idx && param2 < param1))
                                {
                                    curve1 = innerCurve;
                                    curve2 = curve;
                                    idx1 = inner_idx;
                                    idx2 = idx;
                                    param_1 = param2;
                                    param_2 = param1;
                                }

                                // Discards hits that are only the loop's own joints: the end of
                                // one curve meeting the start of the next, the start of curve 0
                                // meeting the end of the last curve, and a curve reporting the
                                // same parameter twice against itself. With four curves, a hit at
                                // the end of curve 1 and the start of curve 2 is a joint, not a
                                // crossing.
                                bool isEndIntersectionOwnCurve = false;
                                // filter own end points
                                // curve 1 follows curve 2 so it is our own curve
                                if (idx2 == idx1 + 1 &&
                                    Math.Abs(param_1 - curve1.GetEndParameter(1)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE && // curve 1, second param, end param
                                    Math.Abs(param_2 - curve2.GetEndParameter(0)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)   // curve 2, first param, start param 
                                {
                                    isEndIntersectionOwnCurve = true;
                                }
                                // similar for first and last curve (modulo intersections): only valid for closed loops
                                if (idx1 == 0 && idx2 == loopCount - 1 && 
                                   Math.Abs(param_1 - curve1.GetEndParameter(0)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE && // curve 1, first param, start param
                                   Math.Abs(param_2 - curve2.GetEndParameter(1)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)   // curve 2, second param, end param 
                                {
                                    isEndIntersectionOwnCurve = true;
                                }
                                if (idx1 == idx2 && Math.Abs(param_1 - param_2) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                                {
                                    isEndIntersectionOwnCurve = true; // self intresection on same curve at the same param
                                }

                                if (!isEndIntersectionOwnCurve)
                                {
                                    // new intersection point
                                    int pointIdx = 0;
                                    // Looks the point up among the known crossings by distance;
                                    // pointIdx ends equal to the list count when no known point
                                    // lies within the tolerance.
                                    foreach (XYZ p in intersectionPoints)
                                    {
                                        if (xyzPoint.DistanceTo(p) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                                        {
                                            break;
                                        }
                                        pointIdx++;
                                    }

                                    // it is new
                                    LoopSelfIntersection loopSelfIntersection = null;
                                    if (pointIdx == intersectionPoints.Count)
                                    {
                                        loopSelfIntersection = new LoopSelfIntersection();
                                        loopSelfIntersection.Id = loopSelfIntersectionId++;
                                        selfIntersections.Add(loopSelfIntersection);
                                        intersectionPoints.Add(xyzPoint);
                                    }
                                    // it already exists, get it
                                    else
                                    {
                                        loopSelfIntersection = selfIntersections[pointIdx];
                                    }

                                    // add both points of intersection but only if they don't exist, yet
                                    bool firstStationAlreadyExists = false;
                                    bool secondStationAlreadyExists = false;
                                    // A crossing exactly at a joint can be reported once as the
                                    // end of one curve and once as the start of the next. For a
                                    // hit at the start of curve1 the previous curve's end
                                    // parameter is looked up, and for a hit at its end the next
                                    // curve's start parameter, wrapping over the first and last
                                    // curve only when the loop is closed. The same is done for
                                    // curve2, so the checks below can treat both descriptions as
                                    // one station.
                                    bool prevIdxAvailable = false;
                                    int prevIdx = idx1 - 1;
                                    double prevParam = 0;
                                    if (Math.Abs(param_1 - curve1.GetEndParameter(0)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE) // first param
                                    {
                                        if (prevIdx == -1 && isClosed)
                                        {
                                            prevIdx = loopCount - 1;
                                        }
                                        if (prevIdx > -1)
                                        {
                                            prevIdxAvailable = true;
                                            Curve prevCurve = loop.ElementAt(prevIdx);
                                            prevParam = prevCurve.GetEndParameter(1);
                                        }
                                    }
                                    bool nextIdxAvailable = false;
                                    int nextIdx = idx1 + 1;
                                    double nextParam = 0;
                                    if (Math.Abs(param_1 - curve1.GetEndParameter(1)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE) // second param
                                    {
                                        if (nextIdx == loopCount && isClosed)
                                        {
                                            nextIdx = 0;
                                        }
                                        if (nextIdx < loopCount) 
                                        {
                                            nextIdxAvailable = true;
                                            Curve nextCurve = loop.ElementAt(nextIdx);
                                            nextParam = nextCurve.GetEndParameter(0);
                                        }
                                    }
                                    bool prevInnerIdxAvailable = false;
                                    int prevInnerIdx = idx2 - 1;
                                    double prevInnerParam = 0;
                                    if (Math.Abs(param_2 - curve2.GetEndParameter(0)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE) // first param
                                    {
                                        if (prevInnerIdx == -1 && isClosed)
                                        {
                                            prevInnerIdx = loopCount - 1;
                                        }
                                        if (prevInnerIdx > -1)
                                        {
                                            prevInnerIdxAvailable = true;
                                            Curve prevInnerCurve = loop.ElementAt(prevInnerIdx);
                                            prevInnerParam = prevInnerCurve.GetEndParameter(1);
                                        }
                                    }
                                    bool nextInnerIdxAvailable = false;
                                    int nextInnerIdx = idx2 + 1;
                                    double nextInnerParam = 0;
                                    if (Math.Abs(param_2 - curve2.GetEndParameter(1)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE) // second param
                                    {
                                        if (nextInnerIdx == loopCount && isClosed)
                                        {
                                            nextInnerIdx = 0;
                                        }
                                        if (nextInnerIdx < loopCount) 
                                        {
                                            nextInnerIdxAvailable = true;
                                            Curve nextInnerCurve = loop.ElementAt(nextInnerIdx);
                                            nextInnerParam = nextInnerCurve.GetEndParameter(0);
                                        }
                                        
                                    }

                                    // check first station uniqueness
                                    foreach (LoopSelfIntersectionStation existingStation in loopSelfIntersection.LoopStations)
                                    {
                                        // A station already exists if an earlier station of this
                                        // same crossing has the same curve index and parameter, or
                                        // matches the neighbouring-curve description of the same
                                        // joint found above.
                                        if (idx1 == existingStation.Idx && Math.Abs(param_1 - existingStation.Param) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                                        {
                                            firstStationAlreadyExists = true;
                                        }
                                        else if (prevIdxAvailable && prevIdx == existingStation.Idx && Math.Abs(prevParam - existingStation.Param) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                                        {
                                            firstStationAlreadyExists = true;
                                        }                                        
                                        else if (nextIdxAvailable && nextIdx == existingStation.Idx && Math.Abs(nextParam - existingStation.Param) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                                        {
                                            firstStationAlreadyExists = true;
                                        }
                                        
                                        if (idx2 == existingStation.Idx && Math.Abs(param_2 - existingStation.Param) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                                        {
                                            secondStationAlreadyExists = true;
                                        }
                                        else if (prevInnerIdxAvailable && prevInnerIdx == existingStation.Idx && Math.Abs(prevInnerParam - existingStation.Param) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                                        {
                                            secondStationAlreadyExists = true;
                                        }
                                        else if (nextInnerIdxAvailable && nextInnerIdx == existingStation.Idx && Math.Abs(nextInnerParam - existingStation.Param) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                                        {
                                            secondStationAlreadyExists = true;
                                        }
                                    }

                                    // add unique first station
                                    if (!firstStationAlreadyExists)
                                    {
                                        // Each station records its crossing so that the walk can
                                        // tell when it returns to a point already on its current
                                        // path.
                                        LoopSelfIntersectionStation station1 = new LoopSelfIntersectionStation()
                                        {
                                            Idx = idx1,
                                            Param = param_1,
                                            Intersection = loopSelfIntersection,
                                        };
                                        loopSelfIntersection.LoopStations.Add(station1);
                                    }

                                    // add unique second station
                                    if (!secondStationAlreadyExists)
                                    {
                                        LoopSelfIntersectionStation station2 = new LoopSelfIntersectionStation()
                                        {
                                            Idx = idx2,
                                            Param = param_2,
                                            Intersection = loopSelfIntersection
                                        };
                                        loopSelfIntersection.LoopStations.Add(station2);
                                    }
                                }
                            }
                        }
                    }
                        
                    inner_idx++;
                }

                idx++;
            }

            // initialize stations and splitting information
            if (!selfIntersections.Any())
            {
                // Without crossings the input loop instance itself is the only result.
                loops.Add(loop);
            }
            else 
            {
                // add start and end
                //first
                Curve firstLoopCurve = loop.ElementAt(0);
                // The loop's start and end become stations so the walk has a first and a last
                // station. For a closed loop both points coincide and end up as two stations of
                // one intersection, (0, first parameter) and (last index, last parameter), or join
                // an existing crossing at that point.
                Curve lastLoopCurve = loop.ElementAt(loopCount - 1);
                double firstParam = firstLoopCurve.GetEndParameter(0);
                double lastParam = lastLoopCurve.GetEndParameter(1);
                XYZ firstLoopPoint = firstLoopCurve.GetEndPoint(0);
                XYZ lastLoopPoint = lastLoopCurve.GetEndPoint(1);

                //first
                int firstPointIdx = 0;
                foreach (XYZ p in intersectionPoints)
                {
                    if (firstLoopPoint.DistanceTo(p) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                    {
                        break;
                    }
                    firstPointIdx++;
                }

                // it is new
                LoopSelfIntersection loopFirstSelfIntersection = null;
                if (firstPointIdx == intersectionPoints.Count)
                {
                    loopFirstSelfIntersection = new LoopSelfIntersection();
                    loopFirstSelfIntersection.Id = loopSelfIntersectionId++;
                    selfIntersections.Add(loopFirstSelfIntersection);
                    intersectionPoints.Add(firstLoopPoint);
                }
                // it already exists, get it
                else
                {
                    loopFirstSelfIntersection = selfIntersections[firstPointIdx];
                }

                // add both points of intersection but only if they don't exist, yet
                bool firstStationAlreadyExists = false;
                // check first station uniqueness
                foreach (LoopSelfIntersectionStation existingStation in loopFirstSelfIntersection.LoopStations)
                {
                    // Only an existing station on curve 0 with the same parameter counts here;
                    // neighbouring curves are not compared.
                    if (existingStation.Idx == 0 && Math.Abs(firstParam - existingStation.Param) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE) 
                    {
                        firstStationAlreadyExists = true;
                    }
                }

                // add unique first station
                if (!firstStationAlreadyExists)
                {
                    LoopSelfIntersectionStation station1 = new LoopSelfIntersectionStation()
                    {
                        Idx = 0,
                        Param = firstParam,
                        Intersection = loopFirstSelfIntersection,
                    };
                    loopFirstSelfIntersection.LoopStations.Add(station1);
                }

                //second
                int lastPointIdx = 0;
                foreach (XYZ p in intersectionPoints)
                {
                    if (lastLoopPoint.DistanceTo(p) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                    {
                        break;
                    }
                    lastPointIdx++;
                }

                // it is new
                LoopSelfIntersection loopLastSelfIntersection = null;
                if (lastPointIdx == intersectionPoints.Count)
                {
                    loopLastSelfIntersection = new LoopSelfIntersection();
                    loopLastSelfIntersection.Id = loopSelfIntersectionId++;
                    selfIntersections.Add(loopLastSelfIntersection);
                    intersectionPoints.Add(lastLoopPoint);
                }
                // it already exists, get it
                else
                {
                    loopLastSelfIntersection = selfIntersections[lastPointIdx];
                }

                // add both points of intersection but only if they don't exist, yet
                bool lastStationAlreadyExists = false;
                // check last station uniqueness
                foreach (LoopSelfIntersectionStation existingStation in loopLastSelfIntersection.LoopStations)
                {
                    if (loopCount-1 == existingStation.Idx && Math.Abs(lastParam - existingStation.Param) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                    {
                        lastStationAlreadyExists = true;
                    }
                }

                // add unique last station
                if (!lastStationAlreadyExists)
                {
                    LoopSelfIntersectionStation station1 = new LoopSelfIntersectionStation()
                    {
                        Idx = loopCount-1,
                        Param = lastParam,
                        Intersection = loopLastSelfIntersection,
                    };
                    loopLastSelfIntersection.LoopStations.Add(station1);
                }

                // loop all intersections and sort loop stations
                List<LoopSelfIntersectionStation> allLoopStations = new List<LoopSelfIntersectionStation>();
                // Sorting each crossing's stations by curve index and parameter and chaining them
                // sets IntersectionSuccessor to the next later pass through the same point,
                // leaving the last pass without one. allLoopStations only collects references here
                // and is sorted on its own below.
                foreach (LoopSelfIntersection lSi in selfIntersections)
                {
                    allLoopStations.AddRange(lSi.LoopStations);

                    lSi.LoopStations.Sort(); // contains station sorting for loop indices
                    LoopSelfIntersectionStation prev = null;
                    foreach (LoopSelfIntersectionStation lSSt in lSi.LoopStations)
                    {
                        if (prev != null)
                        {
                            prev.IntersectionSuccessor = lSSt;
                        }
                        prev = lSSt;
                    }
                }
                // sort all loop self intersection stations too
                allLoopStations.Sort();
                // set loop successors
                LoopSelfIntersectionStation prevStation = null;
                // LoopSuccessor links each station to the next one along the whole loop; the final
                // station in sorted order has none.
                foreach (LoopSelfIntersectionStation lStat in allLoopStations)
                {
                    if(prevStation != null) 
                    {
                        prevStation.LoopSuccessor = lStat;
                    }
                    prevStation = lStat;
                }

                // process
                bool endLoop = false;
                // Each pass restarts at the earliest station and follows LoopSuccessor, recording
                // the stations and their crossing Ids. Meeting a crossing already on the path
                // closes a lobe. Visited stations are jumped over through IntersectionSuccessor,
                // which skips the lobe that has already been cut off.
                while (!endLoop)
                {
                    List<int> intIds = new List<int>();
                    List<LoopSelfIntersectionStation> stationsOnLoop = new List<LoopSelfIntersectionStation>();
                    LoopSelfIntersectionStation currentStation = allLoopStations.First();
                    int startIdx = -1;
                    while (true) // it is possible that stations are visited twice
                    {
                        // find station start
                        if (intIds.Contains(currentStation.Intersection.Id))
                        {
                            // For a figure eight with stations S at the start, X1 and X2 as the
                            // two passes through the crossing, and E at the end: pass one walks S,
                            // X1, then X2 repeats the crossing's Id, so X1 to X2 becomes the first
                            // lobe. Pass two goes S, jumps from visited X1 to X2, reaches E, whose
                            // Id matches S, and builds S to X1 plus X2 to E. Pass three finds S
                            // visited, jumps to E, which has no LoopSuccessor, and stops.
                            CurveLoop newLoop = new CurveLoop();

                            startIdx = intIds.IndexOf(currentStation.Intersection.Id);
                            // Only the part of the path from the first occurrence of the repeated
                            // crossing onward forms the lobe; earlier stations stay unvisited for
                            // later passes.
                            for (int j = startIdx; j < intIds.Count; j++)
                            {
                                var loopStation = stationsOnLoop[j];
                                LoopSelfIntersectionStation succ = loopStation.LoopSuccessor;
                                LoadDivisionUtilities.AppendLoop(newLoop, loop, loopStation.Idx, loopStation.Param, succ.Idx, succ.Param, true);
                                loopStation.Visited = true;
                            }
                            loops.Add(newLoop);
                            break;
                        }
                        else
                        {
                            bool loopFinished = false;
                            // A visited station starts a stretch that is already in an output
                            // loop, so the walk moves on to the next pass through the same point;
                            // with no later pass left, the walk ends.
                            while (currentStation.Visited) // if station was already visited before, take next
                            {
                                if (currentStation.IntersectionSuccessor == null)
                                {
                                    loopFinished = true;
                                    break;
                                }
                                currentStation = currentStation.IntersectionSuccessor;
                            }

                            // Reaching the end of the loop or running out of unvisited passes
                            // turns whatever path has been collected into a last loop and stops
                            // the outer while.
                            if (loopFinished || currentStation.LoopSuccessor == null)
                            {
                                if (stationsOnLoop.Any())
                                {
                                    // the complete loop is only one intersection?
                                    CurveLoop newLoop = new CurveLoop();
                                    
                                    foreach (var loopStation in stationsOnLoop)
                                    {
                                        LoopSelfIntersectionStation currentLoopStation = loopStation;
                                        LoopSelfIntersectionStation succ = currentLoopStation.LoopSuccessor;
                                        LoadDivisionUtilities.AppendLoop(newLoop, loop, currentLoopStation.Idx, currentLoopStation.Param, succ.Idx, succ.Param, true);
                                        currentLoopStation.Visited = true;
                                    }

                                    loops.Add(newLoop);
                                }
                                
                                endLoop = true;
                                break;
                            }
                            else
                            {
                                // add coloop station and intersection ID
                                stationsOnLoop.Add(currentStation);
                                intIds.Add(currentStation.Intersection.Id);
                                currentStation = currentStation.LoopSuccessor;
                            }
                        }
                    }
                    
                }
            }
            return loops;
        }
        
        /// <summary>
        /// One pass of the loop through a crossing point, given as curve index Idx and curve
        /// parameter Param. Stations sort by Idx and then Param, which is their order along the
        /// loop, and comparing with anything that is not a station returns -1.
        /// </summary>
        private class LoopSelfIntersectionStation : IComparable
        {
            public int Idx { get; set; } = -1;

            public double Param { get; set; }

            /// <summary>
            /// Set once the stretch starting at this station has been copied into an output loop.
            /// </summary>
            public bool Visited { get; set; } = false;

            /// <summary>
            /// Next station along the loop in sorted order; null for the last one.
            /// </summary>
            public LoopSelfIntersectionStation LoopSuccessor { get; set; }
            public LoopSelfIntersection Intersection { get; set; }
            /// <summary>
            /// Next pass through the same crossing point in loop order; null for the last pass.
            /// </summary>
            public LoopSelfIntersectionStation IntersectionSuccessor { get; set; }

            public int CompareTo(object obj)
            {
                if (!(obj is LoopSelfIntersectionStation)) return -1;
                LoopSelfIntersectionStation station = obj as LoopSelfIntersectionStation;

                if (this.Idx == station.Idx)
                {
                    return Param.CompareTo(station.Param);
                }
                else
                {
                    return Idx.CompareTo(station.Idx);
                }
            }
        }

        /// <summary>
        /// A distinct crossing point; its Id equals its index in the splitter's lists and is what
        /// the walk compares to detect a return to the point.
        /// </summary>
        private class LoopSelfIntersection
        {
            public int Id { get; set; }

            public List<LoopSelfIntersectionStation> LoopStations { get; set; } = new List<LoopSelfIntersectionStation>();
        }
    }
}
