/*
 * Gathers 2D geometry helpers as extension methods over points, lines and polygons, and hands the
 * raw arithmetic to Calculate. Line intersection returns an IntersectionResult whose UA and UB
 * locate the crossing along each line. Intersect limits the crossing to the segments and
 * IntersectUnbound does not. Both feed the polygon code: Encloses casts a ray with Intersect, and
 * CreateParallel joins offset edges with IntersectUnbound. Other helpers turn point sequences into
 * closed segment lists, merging collinear neighbours, and test whether a set of segments forms one
 * gapless straight line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace BrareRio.WPF.Math.Geo
{
    // ReSharper disable once InconsistentNaming
    public static class Extensions
    {
        #region Geo Structures

        public static double Distance(this Point2D p0, Point2D p1) => Calculate.Distance(p0.X, p0.Y, p1.X, p1.Y);

        public static Point2D ToPoint2D(this Vector2D v) => new Point2D(v.X, v.Y);

        public static Vector2D ToVector2D(this Point2D p) => new Vector2D(p.X, p.Y);

        /// <summary>
        /// The point is taken by ref, so the caller's variable is moved in place.
        /// </summary>
        public static void Move(this ref Point2D point, Vector2D move)
        {
            point.X += move.X;
            point.Y += move.Y;
        }

        /// <summary>
        /// Point2D arrives by value here, so the += only touches the local copy used to build the
        /// returned point, and the caller's point is unchanged.
        /// </summary>
        public static Point2D Moved(this Point2D point, Vector2D move) => new Point2D(point.X += move.X, point.Y += move.Y);

        #endregion


        #region Line2D Dropping

        public static double DropPerpendicular(this Point2D A, Line2D line)
        {
            return Calculate.DropPerpendicular(A.X, A.Y, line.Start.X, line.Start.Y, line.Direction.X, line.Direction.Y);
        }

        #endregion


        #region Mirroring a point
        public static void Mirror(this ref Point2D A, Line2D line)
        {
            // This works relative to the line's start. The offset from Start is reflected using
            // the line's normal, which is Direction turned a quarter turn, and the result is added
            // back to Start.
            Vector2D diff = new Vector2D(line.Start, A);
            Calculate.Mirror(ref diff.X, ref diff.Y, -line.Direction.Y, line.Direction.X);

            A.X = line.Start.X + diff.X;
            A.Y = line.Start.Y + diff.Y;
        }

        /// <summary>
        /// Returns a point which is mirrored about a line
        /// </summary>
        /// <param name="A">The point to mirror</param>
        /// <param name="line">The line on which to mirror</param>
        /// <returns>A new point reflected about the input line</returns>
        public static Point2D Mirrored(this Point2D A, Line2D line)
        {
            Vector2D diff = new Vector2D(line.Start, A);
            Calculate.Mirror(ref diff.X, ref diff.Y, -line.Direction.Y, line.Direction.X);

            return new Point2D(line.Start.X + diff.X, line.Start.Y + diff.Y);
        }

        #endregion // Mirroring a point


        #region Line Intersection

        /// <summary>
        /// Result tells whether a crossing was accepted. UA and UB say where it lies along A and B,
        /// and are checked against 0 at Start and Length at the end point. Failure cases carry the
        /// point (0, 0) and double.MaxValue for both.
        /// </summary>
        public struct IntersectionResult
        {
            public bool Result;
            public Point2D IntersectionPoint;
            public double UA;
            public double UB;
        }

        public static IntersectionResult Intersect(this Line2D A, Line2D B)
        {
            var AEnd = A.GetEndPoint(1);
            var BEnd = B.GetEndPoint(1);

            // Handle the two parallel cases first --------------------------------------------
            if (System.Math.Abs(A.Direction.DotProduct(B.Direction)) > 0.9999999)
            {
                // Parallel or antiparallel segments count as meeting only when they share an
                // endpoint. Collinear overlaps without a shared endpoint, and separate parallel
                // lines, both fall through to the false result below.
                if (A.GetEndPoint(1) == B.Start)
                    return new IntersectionResult()
                    {
                        Result = true,
                        IntersectionPoint = B.Start,
                        UA = A.Length,
                        UB = 0.0
                    };

                if (A.Start == B.GetEndPoint(1))
                    return new IntersectionResult()
                    {
                        Result = true,
                        IntersectionPoint = A.Start,
                        UA = 0.0,
                        UB = B.Length
                    };

                if (A.Start == B.Start)
                    return new IntersectionResult()
                    {
                        Result = true,
                        IntersectionPoint = A.Start,
                        UA = 0.0,
                        UB = 0.0
                    };

                if (A.GetEndPoint(1) == B.GetEndPoint(1))
                    return new IntersectionResult()
                    {
                        Result = true,
                        IntersectionPoint = A.GetEndPoint(1),
                        UA = A.Length,
                        UB = B.Length
                    };

                return new IntersectionResult()
                {
                    Result = false,
                    IntersectionPoint = new Geo.Point2D(0, 0),
                    UA = double.MaxValue,
                    UB = double.MaxValue
                };
            }

            // Not parallel lines, let's find intersect point computationally
            double x, y;
            var result = Calculate.IntersectionPoint(A.Start.X, A.Start.Y, AEnd.X, AEnd.Y,
                                                     B.Start.X, B.Start.Y, BEnd.X, BEnd.Y,
                                                     out x, out y);
            if (!result)
                return new IntersectionResult()
                {
                    Result = false,
                    IntersectionPoint = new Geo.Point2D(0, 0),
                    UA = double.MaxValue,
                    UB = double.MaxValue
                };

            // The parameter comes from whichever direction component is not near zero, by dividing
            // the offset from Start by that component; if both components are tiny, ua stays 0.
            double ua = 0.0;
            if (System.Math.Abs(A.Direction.X) > 1e-07)
                ua = (x - A.Start.X) / (A.Direction.X);
            else if (System.Math.Abs(A.Direction.Y) > 1e-07)
                ua = (y - A.Start.Y) / (A.Direction.Y);

            double ub = 0.0;
            if (System.Math.Abs(B.Direction.X) > 1e-07)
                ub = (x - B.Start.X) / (B.Direction.X);
            else if (System.Math.Abs(B.Direction.Y) > 1e-07)
                ub = (y - B.Start.Y) / (B.Direction.Y);

            // The crossing is accepted only if it lies on both segments, with Precision.DEps
            // allowed past either end. E.g. ua = -0.5 on A rejects it, though x and y are still
            // filled in.
            result = ua > 0.0 - Precision.DEps && ua < A.Length + Precision.DEps && 
                     ub > 0.0 - Precision.DEps && ub < B.Length + Precision.DEps;
            return new IntersectionResult()
            {
                Result = result,
                IntersectionPoint = new Geo.Point2D(x, y),
                UA = ua,
                UB = ub
            };
        }

        /// <summary>
        /// Line/line intersection of non-trimmed lines.
        /// </summary>
        /// <returns>UA and UB are correct, even if the intersection point lies outside the segments.</returns>
        public static IntersectionResult IntersectUnbound(this Line2D A, Line2D B)
        {
            var AEnd = A.GetEndPoint(1);
            var BEnd = B.GetEndPoint(1);

            // Handle the two parallel cases first --------------------------------------------
            if (System.Math.Abs(A.Direction.DotProduct(B.Direction)) > 0.9999999)
            {
                // Parallel lines never give a point here, even when they overlap.
                return new IntersectionResult()
                {
                    Result = false,
                    IntersectionPoint = new Geo.Point2D(0, 0),
                    UA = double.MaxValue,
                    UB = double.MaxValue
                };
            }

            // Not parallel lines, let's find intersect point computationally
            double x, y;
            var result = Calculate.IntersectionPoint(A.Start.X, A.Start.Y, AEnd.X, AEnd.Y,
                                                     B.Start.X, B.Start.Y, BEnd.X, BEnd.Y,
                                                     out x, out y);
            if (!result)
                return new IntersectionResult()
                {
                    Result = false,
                    IntersectionPoint = new Geo.Point2D(0, 0),
                    UA = double.MaxValue,
                    UB = double.MaxValue
                };

            double ua = 0.0;
            if (System.Math.Abs(A.Direction.X) > 1e-07)
                ua = (x - A.Start.X) / (A.Direction.X);
            else if (System.Math.Abs(A.Direction.Y) > 1e-07)
                ua = (y - A.Start.Y) / (A.Direction.Y);

            double ub = 0.0;
            if (System.Math.Abs(B.Direction.X) > 1e-07)
                ub = (x - B.Start.X) / (B.Direction.X);
            else if (System.Math.Abs(B.Direction.Y) > 1e-07)
                ub = (y - B.Start.Y) / (B.Direction.Y);

            // Result is true whenever the infinite lines cross, and UA or UB may be negative or
            // beyond Length.
            return new IntersectionResult()
            {
                Result = true,
                IntersectionPoint = new Geo.Point2D(x, y),
                UA = ua,
                UB = ub
            };
        }

        #endregion // Line Intersection


        #region Polygons & Polylines

        public static List<Line2D> ToClosedPolyline(this IEnumerable<Point2D> points)
        {
            // The points are materialised once, since the loop indexes them and wraps around with
            // modulo.
            var src = points.ToArray();

            // ReSharper disable once UseObjectOrCollectionInitializer
            var res = new List<Line2D>(src.Length);

            for (int i = 0, n = src.Length; i < n; i++)
            {
                // j wraps to 0 on the last point, closing the loop back to the first point.
                int j = (i + 1) % n;
                if (src[i] == src[j])
                    continue;   // Exclude null-length lines

                // Detect collinear lines
                if (i == 0)
                {
                    // First one is ok
                    res.Add(new Line2D(src[i], src[j]));
                    continue;
                }

                // The comparison is against the last kept segment, which may already be a merge of
                // several.
                var lhand = res.LastOrDefault();
                var rhand = new Line2D(src[i], src[j]);
                bool isAdded = false;

                // Nearly parallel or antiparallel neighbours are merged into one segment that runs
                // from the earlier start to the new end. E.g. (0,0)-(1,0) followed by (1,0)-(2,0)
                // becomes (0,0)-(2,0).
                if (System.Math.Abs(lhand.Direction.DotProduct(rhand.Direction)) > 0.99999)
                {
                    // Collinear lines
                    var mLine = new Line2D(lhand.Start, src[j]);
                    res.Remove(lhand);
                    res.Add(mLine);
                    isAdded = true;
                }
                
                // On the closing segment, a collinear first segment is also replaced by one
                // starting at the closing segment's start, so the seam of the loop disappears.
                if (j == 0)
                {
                    // Need to perform check with the last point
                    var firstRes = res.First();
                    if (System.Math.Abs(rhand.Direction.DotProduct(firstRes.Direction)) > 0.99999)
                    {
                        // Collinear lines
                        var mLine = new Line2D(rhand.Start, firstRes.GetEndPoint(1));
                        res.RemoveAt(0);
                        res.Insert(0, mLine);
                        isAdded = true;
                    }
                }

                if (!isAdded)
                    res.Add(rhand);
            }

            return res;
        }
        
        public static bool Encloses(this Polygon2D polygon, Point2D point,
                                    bool excludeboundary = false)
        {
            // The ray starts at the query point with direction (1, 1e-5), so it runs to the right
            // and a hair upward.
            var rycast = new Line2D(point, 
                                  new Point2D(point.X + 1.0, point.Y + 1e-5));
            rycast.TrimEnd(-1e+7);

            var polyArr = polygon.ToArray();

            // fixNum counts the edges the ray crosses; an odd count means inside.
            int fixNum = 0;
            for (int i = 0, n = polygon.Count; i < n; i++)
            {
                var j = (i + 1) % n;
                var line = new Line2D(polyArr[i], polyArr[j]);

                var irslt = Intersect(rycast, line);
                if (irslt.Result)
                {
                    // Lines intersect in segment
                    if (irslt.UA < 1e-07)
                        return !excludeboundary;   // On boundary line

                    // A crossing at an edge's end point is skipped. A vertex shared by two edges
                    // is then counted once, through the following edge, where it is the start.
                    if (line.Length - irslt.UB > 1e-07)
                        fixNum++;
                }
                else
                {
                    // There is no accepted crossing here, e.g. for an edge parallel to the ray.
                    // The point may still lie on that edge, which is checked by its parameter
                    // falling within 0..Length.
                    var ptPar = CalculatePointParameter(line, point);
                    if (ptPar.HasValue &&
                        ptPar.Value >= 0.0 &&
                        ptPar.Value <= line.Length)
                    {
                        return !excludeboundary;  // On boundary line
                    }
                }
            }
            
            // Zero crossings give false, the same answer the parity test below would give.
            if (fixNum == 0)
                return false; // Out of bounds

            return (fixNum % 2) > 0;
        }


        /// <summary>
        /// Point should be indeed on the curve.
        /// </summary>
        public static double? CalculatePointParameter(this Line2D line,
                                                      Point2D point)
        {
            // Each coordinate yields the parameter by dividing its offset from Start by that
            // direction component. When the component is near zero, the coordinate must match
            // Start within 1e-7 and gives 0; otherwise the point is off the line and null is
            // returned.
            double? pX = System.Math.Abs(line.Direction.X) > 1e-07 ?
                        (point.X - line.Start.X) / line.Direction.X :
                        System.Math.Abs(point.X - line.Start.X) <= 1e-07 ? 0.0 : (double?)null;
            if (pX == null)
                return null;

            double? pZ = System.Math.Abs(line.Direction.Y) > 1e-07 ?
                        (point.Y - line.Start.Y) / line.Direction.Y :
                        System.Math.Abs(point.Y - line.Start.Y) <= 1e-07 ? 0.0 : (double?)null;
            if (pZ == null)
                return null;

            // When both components are usable, the two estimates must agree. Start (0,0),
            // direction (0.6,0.8) and point (3,4) give 5 and 5, so 5 is returned; the point (3,5)
            // gives 5 and 6.25, so null is returned.
            if (System.Math.Abs(line.Direction.X) > 1e-07 && System.Math.Abs(line.Direction.Y) > 1e-07 && System.Math.Abs((double)(pX - pZ)) > 1e-07)
                return null; // not belonging to the line

            // For a vertical line pX was forced to 0, so pZ carries the real parameter.
            return System.Math.Abs(line.Direction.X) > 1e-07 ? pX : pZ;
        }

        public static IEnumerable<Line2D> ToSegments(this Polygon2D src)
        {
            int n = src.Count;
            if (n == 0)
                return null;

            // There is one segment per vertex. The last one closes back to the first vertex,
            // because the enumerator runs dry and src.First() is used.
            var res = new Line2D[n];
            var enumerator = src.GetEnumerator();
            if (!enumerator.MoveNext())
                return null;

            var start = enumerator.Current;
            for (int i = 0; i < n; i++)
            {
                var end = enumerator.MoveNext() ? enumerator.Current : src.First();
                res[i] = new Line2D(start, end);
                start = end;
            }

            return res;
        }

        public static Polygon2D CreateParallel(this Polygon2D src, double dist)
        {
            return CreateParallel(src, new[] { dist });
        }

        public static Polygon2D CreateParallel(this Polygon2D src, IEnumerable<double> dists)
        {
            int n = src.Count;
            if (n == 0)
                return null;

            var lines = new Line2D[n];

            var enumerator = src.GetEnumerator();
            if (!enumerator.MoveNext())
                return null;

            // No distances means no offset, and a copy of the polygon is returned.
            if (dists == null || dists.Count() == 0)
                return Polygon2D.Create(src);
            var diststor = dists.GetEnumerator();

            double curDist = 0.0;

            var last = enumerator.Current;
            for (int i = 0; i < n; i++)
            {
                var candidate = enumerator.MoveNext() ? enumerator.Current : src.First();
                // Distances are used one per edge, in order, and once they run out the last one
                // keeps applying. E.g. {1, 2} on a triangle offsets the edges by 1, 2 and 2.
                if (diststor.MoveNext())
                    curDist = diststor.Current;

                var line = new Line2D(last, candidate);
                // Each edge is moved sideways along the orthogonal of its Direction, so the sign
                // of a distance picks the side.
                var shift = line.Direction.Orthogonal().Scaled(curDist);
                lines[i] = line.Moved(shift);

                last = candidate;
            }


            var intersections = new List<Point2D>(n);
            for (int i = 0; i < n; i++)
            {
                // Each new vertex is where the previous offset edge meets the current one as
                // unbounded lines, because offsetting changes where neighbouring edges meet.
                int b4 = (i + n - 1) % n;

                var irslt = IntersectUnbound(lines[b4], lines[i]);

                // Parallel neighbours have no crossing, so their shared vertex is dropped and the
                // result can have fewer vertices than src.
                if (irslt.Result)
                    intersections.Add(irslt.IntersectionPoint);
            }

            return Polygon2D.Create(intersections);
        }



        #region Straight Line Collinearity confirmation

        public static bool AreOneStraightLine(this IEnumerable<Line2D> lines)
        {
            int linesNum = lines.Count();
            // Zero or one segment is trivially a straight line.
            if (linesNum < 2)
                return true;
            

            // Segments shorter than 1e-05 count as points. If all of them are points, they pass
            // only when every start lies within 0.1 of the first start, while a mix of points and
            // real segments fails.
            int zeroLenLinesNum = lines.Count(l => l.Length < 1e-05);
            if (zeroLenLinesNum == linesNum)
            {
                // If all the segments have zero length
                int SamePointLinesNum = lines.Skip(1).Count(
                                            l => Extensions.Distance(l.Start,
                                                                     lines.First().Start) < 0.1) + 1;
                return SamePointLinesNum == linesNum;
            }
            if (zeroLenLinesNum > 0)
                return false;
            // All the segments have positive length

            // We will check all the points lying on the straights lines defined by segments

            bool isOneStraightLine = true;

            // Check if all the lines are parallel
            var direction = lines.First().Direction;
            var exblines = new bool[linesNum];
            exblines[0] = false;
            int index = 1;
            foreach (var l in lines.Skip(1))
            {
                // The dot product is rounded to three decimals, so directions must match to about
                // that precision. Antiparallel segments are flagged here to be reversed later.
                double dot = System.Math.Round(direction.DotProduct(l.Direction), 3);
                exblines[index++] = dot < 0;

                isOneStraightLine &= System.Math.Abs(dot) == 1.0;
            }

            if (isOneStraightLine)
            {
                // Rotating by minus the first direction's angle lays every segment along the X
                // axis, so ordering by start X orders them along the line.
                var trans = Transform2D.CreateRotation(direction.Angle.Negated());

                var trlines = new Line2D[linesNum];
                index = 0;
                foreach (var l in lines)
                {
                    // The reversal makes every segment run the same way, so after the rotation
                    // each segment's start is its left end.
                    trlines[index] = exblines[index] ? l.Reverted() : l;

                    trans.Transform(ref trlines[index].Start);
                    trans.Transform(ref trlines[index].Direction);

                    index++;
                }

                // Starts closer than 1e-05 compare as equal in the sort.
                var ordered = trlines.OrderBy(
                                     l => l.Start.X,
                                     Comparer<double>.Create(
                                         (a, b) => System.Math.Abs(b - a) < 1e-05 ? 0 :
                                                   a < b ? -1 : 1))
                                  .ToList();

                var ending = ordered.First().GetEndPoint(1);
                foreach (var candidate in ordered.Skip(1))
                {
                    // Each sorted segment must start where the previous one ends, by Point2D
                    // equality, so a gap, an overlap or a sideways offset between parallel
                    // segments fails. E.g. for (0,0)-(1,0) and (2,0)-(1,0), the second is reversed
                    // to (1,0)-(2,0) and chains on at (1,0), so the result is true.
                    isOneStraightLine &= ending == candidate.Start;
                    if (!isOneStraightLine)
                        break;

                    ending = candidate.GetEndPoint(1);
                }
            }

            return isOneStraightLine;
        }
        #endregion // Straight Line Collinearity confirmation

        #endregion // Polygons & Polylines

    }
}
