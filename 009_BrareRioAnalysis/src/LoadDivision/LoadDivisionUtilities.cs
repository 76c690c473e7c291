/*
 * Joins loose curves into end-to-end chains, copies stretches of an existing curve loop into
 * another loop, flattens a loop onto a plane and samples points along a loop. MergeCurves and
 * AppendLoop build CurveLoop objects piece by piece, appending in order so that each new piece
 * starts where the previous one ended. ProjectToPlane uses CalcTesselationPoints to decide whether
 * any projection is needed at all. CURVE_PARAM_TOLERANCE is shared by all of them and by
 * LoopSplitter.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Linq;

namespace BrareRio.Analysis.LoadDivision
{
    public static class LoadDivisionUtilities
    {
        /// <summary>
        /// Used both for comparing curve parameters and for comparing distances between points, so
        /// two endpoints closer than 1e-06 count as the same point.
        /// </summary>
        internal const double CURVE_PARAM_TOLERANCE = 1e-06;

        /// <summary>
        /// Returns the joined chains first, followed by each unbound curve as its own single-curve
        /// loop; unbound curves have no endpoints and never take part in joining. Chains whose two
        /// ends meet are returned like any other chain, and an empty input gives an empty list.
        /// </summary>
        public static List<CurveLoop> MergeCurves(IList<Curve> curves)
        {
            List<CurveLoop> loops = new List<CurveLoop>();
            List<CurveLoop> openCurves = new List<CurveLoop>();

            foreach(var curve in curves)
            {
                CurveLoop loop = new CurveLoop();
                loop.Append(curve);
                if (curve.IsBound)
                {
                    openCurves.Add(loop);
                }
                else
                {
                    loops.Add(loop);
                }
            }

            // merge loops
            bool mergeOccurred = true;
            // Full passes repeat until one pass joins nothing, because a join can create new
            // matching ends for chains that sit earlier in the list and were already passed over.
            while (mergeOccurred)
            {
                mergeOccurred = false;
                for (int idx = 0; idx < openCurves.Count; idx++)
                {
                    var loop = openCurves[idx];
                    List<int> mergedLoopIdx = new List<int>();
                    // go over all other loops
                    for (int innerIdx = idx+1; innerIdx < openCurves.Count; innerIdx++)
                    {
                        // Two chains can touch in four ways: end to start needs no flip, end to
                        // end flips the inner chain, start to start flips the outer chain, and
                        // start to end flips both. After the flips the outer chain's end meets the
                        // inner chain's start, so the inner curves can be appended in order. The
                        // outer chain may be flipped and grows during this inner loop, so later
                        // candidates are compared with its updated ends.
                        bool merge = false;
                        var innerLoop = openCurves[innerIdx];
                        // check if loops are overlapping
                        if (loop.Last().GetEndPoint(1).DistanceTo(innerLoop.First().GetEndPoint(0)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                        {
                            merge = true;
                        }
                        else if (loop.Last().GetEndPoint(1).DistanceTo(innerLoop.Last().GetEndPoint(1)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                        {
                            innerLoop.Flip();
                            merge = true;
                        }
                        else if (loop.First().GetEndPoint(0).DistanceTo(innerLoop.First().GetEndPoint(0)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                        {
                            loop.Flip();
                            merge = true;
                        }
                        else if (loop.First().GetEndPoint(0).DistanceTo(innerLoop.Last().GetEndPoint(1)) < LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                        {
                            loop.Flip();
                            innerLoop.Flip();
                            merge = true;
                        }
                        
                        if (merge)
                        {
                            foreach(var c in innerLoop) 
                            {
                                loop.Append(c);
                            }
                            mergedLoopIdx.Add(innerIdx);
                        }
                    }

                    if (mergedLoopIdx.Any())
                    {
                        mergeOccurred = true;
                        // Removing from the highest index down keeps the lower recorded indices
                        // valid; merged indices 3 and 5 are removed as 5, then 3.
                        mergedLoopIdx.Reverse();
                        // merge loop indices
                        foreach (int i in mergedLoopIdx)
                        {
                            openCurves.RemoveAt(i);
                        }
                    }
                }
            }
            List<CurveLoop> resultCurves = new List<CurveLoop>();
            resultCurves.AddRange(openCurves);
            resultCurves.AddRange(loops);

            return resultCurves;
        }

        /// <summary>
        /// Copies the stretch of sourceLoop from paramStart on curve idxStart to paramEnd on curve
        /// idxEnd onto the end of targetLoop. The walk goes forward through the curves when
        /// ascending is true, and otherwise backward with every piece reversed. Indices wrap, so
        /// with four curves, idxStart 2, idxEnd 1 and ascending append the tail of curve 2, all of
        /// curves 3 and 0, then the head of curve 1. Curves are cloned before trimming, and pieces
        /// whose parameter span is within the tolerance are skipped.
        /// </summary>
        public static void AppendLoop(CurveLoop targetLoop, CurveLoop sourceLoop, int idxStart, double paramStart, int idxEnd, double paramEnd, bool ascending)
        {
            // start and end param on same curve: possible shortcut
            if (idxStart == idxEnd && 
                ((ascending && paramEnd > paramStart) ||
                (!ascending && paramEnd < paramStart))) 
            {
                // Reached when both parameters lie on one curve in walk order, so a single trimmed
                // piece suffices; in the opposite order the else branch goes all the way round the
                // loop back to the same curve.
                var newCurve = sourceLoop.ElementAt(idxStart).Clone();

                if (Math.Abs(paramStart- paramEnd) > LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                {
                    if (ascending)
                    {
                        newCurve.MakeBound(paramStart, paramEnd);
                    }
                    else
                    {
                        // MakeBound takes the smaller parameter first, so the descending piece is
                        // bounded from paramEnd to paramStart and then reversed to run in walk
                        // direction.
                        newCurve.MakeBound(paramEnd, paramStart);
                        newCurve = newCurve.CreateReversed();
                    }
                    targetLoop.Append(newCurve);
                }
            }
            else 
            { 
                Curve newCurve1 = sourceLoop.ElementAt(idxStart).Clone();  // also works for lines
                // Far end of the start curve in walk direction: its end parameter when ascending
                // and its start parameter when descending, with the period or 0 standing in for an
                // unbound curve.
                double tempParam = ascending ? 
                    (newCurve1.IsBound ? newCurve1.GetEndParameter(1) : newCurve1.Period) : 
                    (newCurve1.IsBound ? newCurve1.GetEndParameter(0) : 0);

                if (Math.Abs(paramStart - tempParam) > LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                {
                    if (ascending)
                    {
                        newCurve1.MakeBound(paramStart, tempParam);
                    }
                    else
                    {
                        newCurve1.MakeBound(tempParam, paramStart);
                        newCurve1 = newCurve1.CreateReversed();
                    }
                    targetLoop.Append(newCurve1);
                }
            
            
                // Steps to the neighbouring index, wrapping at either end, and copies each curve
                // up to but excluding idxEnd in full.
                int intermediateIdx = ascending ? idxStart + 1 : idxStart - 1;
                if (intermediateIdx < 0) 
                {
                    intermediateIdx = sourceLoop.NumberOfCurves() - 1; // wrap around
                }
                if (intermediateIdx > sourceLoop.NumberOfCurves() - 1) 
                { 
                    intermediateIdx = 0; // wrap around
                }
                while(intermediateIdx != idxEnd)
                {
                    var intermediateCurve = sourceLoop.ElementAt(intermediateIdx).Clone();
                    if (!ascending) 
                    {
                        intermediateCurve = intermediateCurve.CreateReversed();
                    }
                    // add complete new curve to existing loop
                    targetLoop.Append(intermediateCurve);
                    intermediateIdx = ascending ? intermediateIdx + 1 : intermediateIdx - 1;
                    if (intermediateIdx < 0)
                    {
                        intermediateIdx = sourceLoop.NumberOfCurves() - 1; // wrap around
                    }
                    if (intermediateIdx > sourceLoop.NumberOfCurves() - 1)
                    {
                        intermediateIdx = 0; // wrap around
                    }
                }

                Curve newCurve2 = sourceLoop.ElementAt(idxEnd).Clone(); // also works for lines

                // Near end of the last curve in walk direction, so the final piece runs from there
                // to paramEnd.
                double tempParam2 = ascending ?
                    (newCurve2.IsBound ? newCurve2.GetEndParameter(0) : 0) :
                    (newCurve2.IsBound ? newCurve2.GetEndParameter(1) : newCurve2.Period);
                if (Math.Abs(paramEnd - tempParam2) > LoadDivisionUtilities.CURVE_PARAM_TOLERANCE)
                {
                    if (ascending)
                    {
                        newCurve2.MakeBound(tempParam2, paramEnd);
                    }
                    else
                    {
                        newCurve2.MakeBound(paramEnd, tempParam2);
                        newCurve2 = newCurve2.CreateReversed();
                    }
                    targetLoop.Append(newCurve2);
                }
            }
        }

        /// <summary>
        /// Projects the given boundary loop onto the given plane.
        /// </summary>
        public static CurveLoop ProjectToPlane(CurveLoop loop, Plane plane)
        {
            // Returns the very same loop instance when every tessellation point lies within 1e-06
            // of the plane, and otherwise builds a new loop. A multi-curve loop holding an unbound
            // curve throws in CalcTesselationPoints before any projection takes place.
            bool alreadyInPlane = true;
            //check if already in plane
            foreach (var pt in LoadDivisionUtilities.CalcTesselationPoints(loop))
            {
                plane.Project(pt, out Autodesk.Revit.DB.UV uv, out double distance);
                if (Math.Abs(distance) > 1E-06)
                {
                    alreadyInPlane = false;
                    break;
                }
            }
            if (alreadyInPlane) 
            {
                return loop;
            }

            // project curve loop into plane
            CurveLoop projected_curve_loop = new CurveLoop();
            foreach (var curve in loop)
            {
                try
                {
                    var prCurve = BrareRio.DBUtils.CurveGeometryHelper.orthoProjectIntoPlane(curve, plane);
                    projected_curve_loop.Append(prCurve);
                }
                catch
                {
                    // A failure in the projection helper or in appending a projected curve yields
                    // null rather than a partial loop, so callers have to handle null.
                    return null;
                }
   
            }
            return projected_curve_loop;
        }
        
        /// <summary>
        /// Collects each curve's tessellation points in loop order, leaving out each curve's last
        /// point because in a joined loop it repeats the next curve's first point. For an open
        /// chain the chain's final point is therefore missing, and a curve with an empty
        /// tessellation adds nothing.
        /// </summary>
        public static List<XYZ> CalcTesselationPoints(CurveLoop loop)
        {
            List<XYZ> tessPoints = new List<XYZ>();
            int numberOfCurves = loop.NumberOfCurves();

            foreach (var curve in loop) 
            {
                if (numberOfCurves > 1) 
                {
                    // Unbound curves are accepted only when the loop holds a single curve.
                    if (!curve.IsBound) 
                    {
                        throw new InvalidOperationException("Unbound curve found.");
                    }
                }

                IList<XYZ> curveTessellationPoints = curve.Tessellate();
                int sizePlusOne = curveTessellationPoints.Count() - 1;
                for (int i = 0; i < sizePlusOne; i++) 
                {
                    tessPoints.Add(curveTessellationPoints[i]);
                }
            }
            return tessPoints;
        }
    }
}
