/*
 * Turns Revit curves into sample points, parameters or arc pieces, and thins or merges the
 * resulting point and curve lists. A parameter at a given distance along a curve is found by
 * recursive bisection: each half's length comes from computeDistanceInCurve's chord sums, and
 * getCurveParameters walks a curve with it to place evenly spaced parameters.
 * computeApproximationParametes and computeApproximationPoints pick that spacing so a curve splits
 * into whole pieces no longer than a requested maximum. The preprocess overloads drop neighbours
 * closer than a tolerance but keep the input's final item. Points are hashed by snapping their
 * coordinates to a grid of tolerance-sized cells.
 */
namespace BrareRio.Revit.Geometry
{
    using Autodesk.Revit.DB;
    using BrareRio;
    using BrareRio.DBUtils;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static partial class GeomFunc
    {
        /// <summary>
        /// Builds the arcs that approximate the bound part of an ellipse: it approximates the full
        /// unbound ellipse, keeps the arcs whose start parameters fall inside the ellipse's range,
        /// and then trims the first and last of them to the ellipse's real end points. It returns
        /// null when no arc falls in range or an end point cannot be projected.
        /// </summary>
        public static IList<Curve> approximateAsArcSegments(Ellipse ellipse)
        {
            if (ellipse == null) throw new ArgumentNullException();
            IList<double> arcParams;
            if (!ellipse.IsBound) return approximateAsArcSegmentsUnbound(ellipse, out arcParams);

            double p0 = ellipse.GetEndParameter(0);
            double p1 = ellipse.GetEndParameter(1);
            XYZ ptStart = ellipse.GetEndPoint(0);
            XYZ ptEnd = ellipse.GetEndPoint(1);
            Ellipse eUnbound = ellipse.Clone() as Ellipse;
            eUnbound.MakeUnbound();
            IList<Curve> arcs = approximateAsArcSegmentsUnbound(eUnbound, out arcParams);
            // A negative start parameter means the range crosses the seam at zero. Each arc is
            // copied with its parameter shifted down by 2π so those copies cover the negative
            // side. For example, arcs starting at 0, π/2, π and 3π/2 gain copies at -π/2, -π,
            // -3π/2 and -2π, and the sort below puts them in order.
            if (p0 < 0)
            {
                int cnt = arcs.Count;
                for (int i = 1; i <= cnt; i++)
                {
                    arcs.Add(arcs[cnt - i].Clone());
                    arcParams.Add(arcParams[cnt - i] - 2 * Math.PI);
                }
            }

            var zippedEllipseArcs = arcParams.Zip(arcs, (double p, Curve arc) => new { p, arc });
            var orderedEllipseArcs = zippedEllipseArcs.OrderBy(it => it.p);

            var tmp = (from it in orderedEllipseArcs
                       where it.p >= p0
                       select it).TakeUntil((it) => it.p >= p1);

            // The range starts after the last arc's start, so no arc passed the filter. The first
            // arc is wrapped around to serve as the only segment.
            bool fullCircle = p0 > orderedEllipseArcs.Last().p;

            var arcSegments = tmp.ToList();
            if (fullCircle)
            {
                arcSegments.Add(new { p = 0.0, arc = orderedEllipseArcs.First().arc.Clone() });
            }

            else if (!arcSegments.Any()) return null;

            else if (p1 > orderedEllipseArcs.Last().p)
            {
                arcSegments.Add(new { p = 0.0, arc = orderedEllipseArcs.First().arc.Clone() });
            }

            // The end points are projected onto the arcs, not taken from the ellipse's parameters,
            // because an arc's own parameters differ from the ellipse's.
            var res = arcSegments.First().arc.Project(ptStart);
            if (res == null) return null;
            double pStart = res.Parameter;
            double pEndUnbound = arcSegments.First().arc.GetEndParameter(1);

            var res2 = arcSegments.Last().arc.Project(ptEnd);
            if (res2 == null) return null;
            double pEnd = res2.Parameter;

            // MakeBound changes the arc objects in place. Middle arcs keep their full extent, and
            // only the outer ends are trimmed.
            if (arcSegments.Count == 1) arcSegments.First().arc.MakeBound(pStart, pEnd);
            else
            {
                // set parameters of first and last arc
                arcSegments.First().arc.MakeBound(pStart, pEndUnbound);
                arcSegments.Last().arc.MakeBound(arcSegments.Last().arc.GetEndParameter(0), pEnd);
            }

            var ress = arcSegments.Select(it => it.arc).ToList();
            return ress;
        }

        /// <summary>
        /// Collects the points that Revit places when it divides the curve into a DividedPath with
        /// spacing dist. The SubTransaction is rolled back, so the document is left as it was;
        /// Revit only allows it inside an open Transaction.
        /// </summary>
        public static List<XYZ> getCurvePoints(Document revitDoc, Curve tCurve, double dist)
        {
            List<XYZ> pts = new List<XYZ>();
            using (SubTransaction trans = new SubTransaction(revitDoc))
            {
                trans.Start();

                DividedPath div = GeometryHelper.creatDividedPathFromCurves(revitDoc, new List<Curve>(1) { tCurve }, dist);
                // Regenerate is needed here so that the new path has geometry before it is read.
                revitDoc.Regenerate();

                Options opt = new Options();
                opt.ComputeReferences = true;
                opt.IncludeNonVisibleObjects = true;
                opt.DetailLevel = ViewDetailLevel.Fine;
                GeometryElement gElem = div.get_Geometry(opt);

                foreach (GeometryObject gObj in gElem)
                {
                    if (gObj is Autodesk.Revit.DB.Point)
                    {
                        pts.Add((gObj as Autodesk.Revit.DB.Point).Coord);
                    }
                }

                revitDoc.Delete(div.Id);
                trans.RollBack();
            }

            return pts;
        }

        /// <summary>
        /// Walks the parameter range in nSeg equal steps. Each step's length is estimated as step
        /// size times the first-derivative length, and a point is emitted each time the running
        /// total reaches maxDist. For example, a curve of length 10 over [0,1] with nSeg 1000 adds
        /// about 0.01 per step, so maxDist 1 gives a point roughly every 100 steps. Lines go to
        /// getLinePoints instead.
        /// </summary>
        public static List<XYZ> getCurvePoints(Curve tCurve, double maxDist, int nSeg = 1000)
        {
            if (tCurve == null) throw new ArgumentNullException();
            if (tCurve is Line) return getLinePoints(tCurve as Line, maxDist);
            List<XYZ> res = new List<XYZ>();

            res.Add(tCurve.GetEndPoint(0));
            double s = tCurve.GetEndParameter(0);
            double e = tCurve.GetEndParameter(1);
            double t = s;

            double res_segLength = (e - s) / nSeg;
            Transform derive;

            // xyz series
            double currentDist = 0;
            while (t <= e - res_segLength)
            {
                derive = tCurve.ComputeDerivatives(t, false);
                currentDist += res_segLength * derive.BasisX.GetLength();
                if (currentDist >= maxDist)
                {
                    res.Add(tCurve.Evaluate(t, false));
                    currentDist = 0;
                }

                t += res_segLength;
            }

            // The end point is appended only when the last sample is not already on it, so the end
            // is never duplicated.
            if (!res.Last().IsAlmostEqualTo(tCurve.GetEndPoint(1)))
                res.Add(tCurve.GetEndPoint(1));

            return res;
        }

        /// <summary>
        /// Steps the line's parameter by maxDist, treating a parameter step as a distance. maxDist
        /// is expected to be positive, since the loop advances only by it.
        /// </summary>
        public static List<XYZ> getLinePoints(Line tLine, double maxDist)
        {
            List<XYZ> res = new List<XYZ>();
            res.Add(tLine.GetEndPoint(0));
            double s = tLine.GetEndParameter(0);
            double e = tLine.GetEndParameter(1);

            double t = s + maxDist;
            while (t <= e)
            {
                res.Add(tLine.Evaluate(t, false));
                t += maxDist;
            }

            if (!res.Last().IsAlmostEqualTo(tLine.GetEndPoint(1)))
                res.Add(tLine.GetEndPoint(1));

            return res;
        }

        /// <summary>
        /// Marches from sParam in nSeg equal parameter chunks, summing chord lengths. When the sum
        /// reaches spacing, it finds the exact parameter inside the current chunk where the
        /// remaining distance is covered, records it and restarts the count there. sParam itself is
        /// never added to the result.
        /// </summary>
        public static List<double> getCurveParameters(
            IGeoCurve tCurve, double spacing, double sParam, double eParam, double tol, int nSeg)
        {
            List<double> res = new List<double>();

            double p = sParam;
            double res_segLength = (eParam - sParam) / nSeg;

            double currentDist = 0;
            while (p <= eParam)
            {
                XYZ a = tCurve.evaluate(p);
                XYZ b = tCurve.evaluate(Math.Min(p + res_segLength, eParam));
                double vecLength = a.DistanceTo(b);

                currentDist += vecLength;
                if (BrareRio.Utils.Math.isGreaterOrEqual(currentDist, spacing))
                {
                    // Example: with spacing 2 and four chunks of 0.5, distToLast is 1.5, so 0.5
                    // more must be found within the fourth chunk.
                    double distToLast = currentDist - vecLength;
                    double lastPoint = spacing - distToLast;
                    double nextParam = getParameterAtDistance(tCurve, lastPoint, Math.Max(p, sParam), Math.Min(p + res_segLength, eParam), tol);
                    res.Add(nextParam);

                    currentDist = 0;
                    p = nextParam;
                }

                else p += res_segLength;
            }

            return res;
        }

        /// <summary>
        /// Recursive bisection. It measures the first half of [sParam, eParam] and recurses into
        /// that half if it is longer than cvDist, or into the second half with the remainder
        /// otherwise. It stops when the remaining distance is within tol of zero. Example on a
        /// unit-speed curve over [0,4] with target 3: first half 2 ≤ 3, so it recurses on [2,4]
        /// with 1; half 1 is not &gt; 1, so it recurses on [3,4] with 0 and returns 3.
        /// </summary>
        public static double getParameterAtDistance(IGeoCurve tCurve, double cvDist, double sParam, double eParam, double tol)
        {
            if (BrareRio.Utils.Math.isAlmostEqualTo(cvDist, 0, tol)) return sParam;
            double paramRange = eParam - sParam;
            double step = paramRange * 0.5;
            double p = sParam + step;

            double dist = 0;
            // The sample count scales with the range: 100 per parameter unit, at least 10, but a
            // single chord once the range is below 1e-3.
            int nSeg = paramRange > 1e-3 ? (int)Math.Max(100 * paramRange, 10) : 1;

            // This is false only when the range is empty or too small to split, which ends the
            // recursion.
            if (p < eParam)
            {
                dist += computeDistanceInCurve(tCurve, p - step, p, nSeg);
                if (dist > cvDist)
                {
                    double res = getParameterAtDistance(tCurve, cvDist, sParam, p, tol);
                    p = res;
                }

                else
                {
                    double newDistVal = cvDist - dist;
                    double res = getParameterAtDistance(tCurve, newDistVal, p, eParam, tol);
                    p = res;
                }
            }

            return Math.Min(p, eParam);
        }

        public static double getParameterAtDistance(Curve tCurve, double cvDist, double sParam, double eParam, double tol)
        {
            var cv = RvtCurve.create(tCurve);
            return getParameterAtDistance(cv, cvDist, sParam, eParam, tol);
        }

        public static double computeDistanceInCurve(Curve tCurve, double sParam, double eParam, int nSeg = 100)
        {
            var cv = RvtCurve.create(tCurve);
            return computeDistanceInCurve(cv, sParam, eParam, nSeg);
        }

        /// <summary>
        /// Sums chord lengths over nSeg equal parameter steps, which never exceeds the true arc
        /// length and approaches it as nSeg grows. An empty or reversed range, or a non-positive
        /// nSeg, gives 0.
        /// </summary>
        public static double computeDistanceInCurve(IGeoCurve tCurve, double sParam, double eParam, int nSeg = 100)
        {
            if (tCurve == null) throw new ArgumentNullException();
            if (eParam <= sParam || nSeg <= 0) return 0;
            double res_segLength = (eParam - sParam) / nSeg;

            double res = 0;
            XYZ previosPt = tCurve.evaluate(sParam);
            for (int i = 0; i < nSeg; ++i)
            {
                XYZ a = tCurve.evaluate(sParam + (i + 1) * res_segLength);
                res += a.DistanceTo(previosPt);
                previosPt = a;
            }

            return res;
        }

        public static List<double> computeApproximationParametes(IGeoCurve tCurve, double maxDist, double sParam = 0.0, double eParam = 1.0, double tol = 1e-8, int nSeg = 100)
        {
            if (BrareRio.Utils.Math.isLess(maxDist, ShortCurveTolerance)) return null;
            // Rounding to 4 decimals before Ceiling keeps a ratio such as 3.00000001 from becoming
            // 4. For example, length 10 and maxDist 3 gives 3.3333, so 4 segments of spacing 2.5,
            // while length 9 gives exactly 3 segments.
            int nSegments = (int)Math.Ceiling(Math.Round(tCurve.length() / maxDist, 4));
            double spacing = tCurve.length() / nSegments;

            var res = getCurveParameters(tCurve, spacing, sParam, eParam, tol, nSeg);
            return res;
        }

        /// <summary>
        /// Forwards without nSeg, so Revit curves always use the default of 100 chunks.
        /// </summary>
        public static List<double> computeApproximationParametes(Curve tCurve, double maxDist, double sParam = 0.0, double eParam = 1.0, double tol = 1e-8)
        {
            return computeApproximationParametes(RvtCurve.create(tCurve), maxDist, sParam, eParam, tol);
        }

        public static List<XYZ> computeApproximationPoints(IGeoCurve tCurve, double maxDist, double sParam = 0.0, double eParam = 1.0, double tol = 1e-8)
        {
            List<double> ptParams = computeApproximationParametes(tCurve, maxDist, sParam, eParam, tol);
            // Fewer than two parameters cannot describe a polyline, so null is returned in that
            // case as well as when maxDist is below the short-curve tolerance.
            if (ptParams == null || ptParams.Count < 2) return null;
            return ptParams.Select(p => tCurve.evaluate(p)).ToList();
        }

        public static List<XYZ> computeApproximationPoints(Curve tCurve, double maxDist, double sParam = 0.0, double eParam = 1.0, double tol = 1e-8)
        {
            return computeApproximationPoints(RvtCurve.create(tCurve), maxDist, sParam, eParam, tol);
        }

        /// <summary>
        /// Replaces consecutive lines whose directions pass isParallel with one line from the first
        /// line's start to the second line's end, assuming the curves are chained end to start.
        /// Non-line curves are kept as they are. The list must be non-empty because of First.
        /// </summary>
        public static List<Curve> removeCollinerarCurves(List<Curve> curves, double tol = 1e-8)
        {
            List<Curve> res = new List<Curve>();
            res.Add(curves.First());

            for (int i = 1; i < curves.Count; ++i)
            {
                Curve last = res.Last();
                Curve next = curves[i];

                // exceptional case of collinear vector
                if (last is Line && next is Line
                    && GeometryHelper.isParallel((last as Line).Direction, (next as Line).Direction, tol))
                    res[res.Count - 1] = Line.CreateBound(last.GetEndPoint(0), next.GetEndPoint(1));

                else
                    res.Add(next);
            }

            return res;
        }

        /// <summary>
        /// Keeps the first two points. For each later point, if the segment into it runs the same
        /// way as the last kept segment, the last kept point is moved forward instead of adding a
        /// new one. For example, (0,0), (1,0), (2,0), (2,1) becomes (0,0), (2,0), (2,1).
        /// </summary>
        public static List<XYZ> removeCollinerarPoints(List<XYZ> pts, double tol = 1e-8)
        {
            if (pts == null || pts.Count <= 2) return pts;

            List<XYZ> res = new List<XYZ>();
            res.Add(pts.First());
            res.Add(pts[1]);
            for (int i = 2; i < pts.Count; ++i)
            {
                var c = res.Count;
                XYZ resTang = (res[c - 1] - res[c - 2]).Normalize();
                // The last kept point always equals pts[i-1] at this point, because every pass
                // either replaces it with or appends pts[i]. So this direction starts from the
                // kept polyline's end.
                XYZ newTang = (pts[i] - pts[i - 1]).Normalize();

                if (GeometryHelper.isCodirectional(resTang, newTang, tol))
                    res[res.Count - 1] = pts[i];

                else
                    res.Add(pts[i]);
            }

            return res;
        }

        /// <summary>
        /// Drops each point lying within tol of the last kept point.
        /// </summary>
        public static List<XYZ> preprocessAccordingTolerance(List<XYZ> pts, double tol)
        {
            if (pts == null || pts.Count < 2) return pts;
            List<XYZ> res = new List<XYZ>();
            res.Add(pts.First());
            foreach (XYZ pt in pts.Skip(1))
            {
                // exceptional case of point/parameter lying too close
                if (BrareRio.Utils.Math.isGreater(res.Last().DistanceTo(pt), tol))
                    res.Add(pt);
            }

            // If at least two points survive and the end differs from the input's last point, the
            // last kept point is swapped for the input's end, so the output still ends where the
            // input did. If only the first point survives, the end is not restored.
            if (res.Count >= 2
            && !BrareRio.Utils.Math.isEqual(res.Last().DistanceTo(pts.Last()), tol))
                res[res.Count - 1] = pts.Last();

            return res;
        }

        public static List<XYZ> preprocessAccordingRevitCurveTolerance(List<XYZ> pts, double tol = 1e-4)
        {
            return preprocessAccordingTolerance(pts, ShortCurveTolerance + tol);
        }

        /// <summary>
        /// Generic form of the same thinning: Get(list, index) supplies the position compared for
        /// each item. The threshold is ShortCurveTolerance plus tol, and the list must be
        /// non-empty.
        /// </summary>
        public static IList<T> preprocessAccordingRevitCurveTolerance<T>(IList<T> items, Func<IList<T>, int, XYZ> Get, double tol = 1e-4)
        {
            List<T> res = new List<T>();
            res.Add(items.First());
            for (int i = 1; i < items.Count; ++i)
            {
                bool tooClose = BrareRio.Utils.Math.isGreater(Get(res, res.Count - 1).DistanceTo(Get(items, i)), ShortCurveTolerance + tol);
                if (tooClose == true)
                    res.Add(items[i]);
            }

            if (res.Count >= 2
                && !BrareRio.Utils.Math.isEqual(Get(res, res.Count - 1).DistanceTo(Get(items, items.Count - 1)), tol))
                res[res.Count - 1] = items.Last();
            return res;
        }

        /// <summary>
        /// Same thinning for point pairs: only Item1 is compared, and each whole tuple is kept or
        /// dropped together.
        /// </summary>
        public static List<Tuple<XYZ, XYZ>> preprocessAccordingRevitCurveTolerance(List<Tuple<XYZ, XYZ>> ctrlPts, double tol = 1e-4)
        {
            List<Tuple<XYZ, XYZ>> res = new List<Tuple<XYZ, XYZ>>();
            res.Add(ctrlPts.First());
            foreach (var pt in ctrlPts.Skip(1))
            {
                // exceptional case of point/parameter lying too close
                if (BrareRio.Utils.Math.isGreater(res.Last().Item1.DistanceTo(pt.Item1), ShortCurveTolerance + tol))
                    res.Add(pt);
            }

            if (res.Count >= 2
                && !BrareRio.Utils.Math.isEqual(ctrlPts.Last().Item1.DistanceTo(res.Last().Item1), tol))
                res[res.Count - 1] = ctrlPts.Last();
            return res;
        }

        public static List<Tuple<XYZ, XYZ, double>> preprocessAccordingRevitCurveTolerance(List<Tuple<XYZ, XYZ, double>> ctrlPts, double tol = 1e-4)
        {
            List<Tuple<XYZ, XYZ, double>> res = new List<Tuple<XYZ, XYZ, double>>();
            res.Add(ctrlPts.First());
            foreach (var pt in ctrlPts.Skip(1))
            {
                // exceptional case of point/parameter lying too close
                if (BrareRio.Utils.Math.isGreater(res.Last().Item1.DistanceTo(pt.Item1), ShortCurveTolerance + tol))
                    res.Add(pt);
            }

            if (res.Count >= 2
                && !BrareRio.Utils.Math.isEqual(ctrlPts.Last().Item1.DistanceTo(res.Last().Item1), tol))
                res[res.Count - 1] = ctrlPts.Last();
            return res;
        }

        /// <summary>
        /// Compares every consecutive gap with the first one within tol. Null or two or fewer
        /// points count as equidistant.
        /// </summary>
        public static bool areEquidistant(List<XYZ> pts, double tol = 1e-4)
        {
            if (pts == null || pts.Count <= 2) return true;

            double dist = pts[0].DistanceTo(pts[1]);
            for (int i = 2; i < pts.Count; ++i)
            {
                if (!BrareRio.Utils.Math.isAlmostEqualTo(pts[i - 1].DistanceTo(pts[i]), dist, tol)) return false;
            }

            return true;
        }

        /// <summary>
        /// A PolyCurve converts itself. An RvtCurve becomes a one-curve loop around its BaseCurve,
        /// and any other IGeoCurve yields null.
        /// </summary>
        public static CurveLoop toCurveLoop(IGeoCurve cv)
        {
            if (cv is PolyCurve) return (cv as PolyCurve).toCurveLoop();
            if (cv is RvtCurve) return CurveLoop.Create(new List<Curve> { (cv as RvtCurve).BaseCurve });
            return null;
        }

        #region hash
        /// <summary>
        /// Points in the same tol-sized grid cell get equal hashes. Each 64-bit coordinate is
        /// folded to 32 bits by XOR with its high half, and the three results are XORed together.
        /// Two points closer than tol can still hash differently if they round to neighbouring
        /// cells.
        /// </summary>
        public static int generateHashCode(XYZ pt, double tol = 1E-8)
        {
            long x, y, z;
            mapToGrid(pt, tol, out x, out y, out z);
            return (int)(x ^ (x >> 32) ^ y ^ (y >> 32) ^ z ^ (z >> 32));
        }

        /// <summary>
        /// Rounds each coordinate divided by tol to the nearest long. For example, with tol 1e-8, X
        /// = 0.123456789 maps to 12345679.
        /// </summary>
        private static void mapToGrid(XYZ pt, double tol, out long x, out long y, out long z)
        {
            try
            {
                x = checked(((long)Math.Round(pt.X / tol, 0)));
                y = checked(((long)Math.Round(pt.Y / tol, 0)));
                z = checked(((long)Math.Round(pt.Z / tol, 0)));
            }
            catch (OverflowException e)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("EqualityComparerXYZ.mapToGrid() caued an overflow.", e);
                x = long.MaxValue;
                y = long.MaxValue;
                z = long.MaxValue;
            }
        }
        #endregion hash
    }
}
