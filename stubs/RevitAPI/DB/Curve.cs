// Stand-in for the Revit API (Autodesk.Revit.DB.Curve): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A curve given by a point function over its raw parameter range.</summary>
    public abstract class Curve : GeometryObject
    {
        protected double _start;
        protected double _end;

        public bool IsBound { get; protected set; } = true;

        public virtual bool IsCyclic => false;

        public virtual double Period => 0.0;

        public virtual double Length => Math.Abs(_end - _start);

        /// <summary>
        /// Returns the stored bounds even after MakeUnbound, and an index other than 0 or 1 throws
        /// System.ArgumentOutOfRangeException. Revit throws its own Autodesk.Revit.Exceptions types
        /// in both cases, so handlers written for those types do not catch this.
        /// </summary>
        public double GetEndParameter(int index) => index == 0 ? _start : index == 1 ? _end : throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>
        /// Evaluates at the stored bounds even after MakeUnbound, where Revit throws for an unbound
        /// curve.
        /// </summary>
        public XYZ GetEndPoint(int index) => Evaluate(GetEndParameter(index), false);

        /// <summary>A normalized parameter runs from 0 at the start to 1 at the end.</summary>
        public XYZ Evaluate(double parameter, bool normalized) => pointAt(normalized ? _start + parameter * (_end - _start) : parameter);

        protected abstract XYZ pointAt(double rawParameter);

        /// <summary>Number of chords a tessellation uses.</summary>
        protected virtual int segmentCount() => 1;

        /// <summary>
        /// Gives segmentCount() equal chords by normalized parameter, so a curve that does not
        /// override it gets just its two end points. Revit instead refines its tessellation to a
        /// display tolerance.
        /// </summary>
        public IList<XYZ> Tessellate()
        {
            int n = segmentCount();
            List<XYZ> points = new List<XYZ>(n + 1);
            for (int i = 0; i <= n; i++)
                points.Add(Evaluate((double)i / n, true));
            return points;
        }

        /// <summary>The length of the tessellation's polyline, for curves without a closed form.</summary>
        protected double tessellatedLength()
        {
            IList<XYZ> points = Tessellate();
            double length = 0.0;
            for (int i = 1; i < points.Count; i++)
                length += points[i].DistanceTo(points[i - 1]);
            return length;
        }

        public abstract Curve CreateReversed();

        /// <summary>The curve element this curve is the geometry of; null for a free curve.</summary>
        internal Element Owner { get; set; }

        /// <summary>A reference to an end point of the curve element; null for a free curve.</summary>
        public Reference GetEndPointReference(int index) =>
            Owner == null ? null : new Reference(Owner) { GlobalPoint = GetEndPoint(index) };

        // Copies, bounds, derivatives, projection and intersection.

        public double ApproximateLength => Length;

        public Curve Clone() => (Curve)MemberwiseClone();

        public void MakeBound(double startParameter, double endParameter)
        {
            _start = startParameter;
            _end = endParameter;
            IsBound = true;
        }

        public void MakeUnbound() => IsBound = false;

        /// <summary>The curve moved by the transform; each kind of curve makes its own copy.</summary>
        public virtual Curve CreateTransformed(Transform transform) =>
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("The stand-in cannot transform a " + GetType().Name + ".");

        /// <summary>Origin: the point; BasisX: first derivative; BasisY: second derivative; BasisZ: their cross product.</summary>
        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            double range = _end - _start;
            double u = normalized ? _start + parameter * range : parameter;
            // The derivatives are central differences with a step of 1e-4 of the raw range (1e-4
            // itself when the range is near zero), so they are approximations where Revit's are
            // exact; for a raw range of 0 to 10 the step h is 0.001.
            double h = 1.0e-4 * (Math.Abs(range) > 1.0e-12 ? Math.Abs(range) : 1.0);
            XYZ p0 = pointAt(u - h), p = pointAt(u), p1 = pointAt(u + h);
            XYZ d1 = (p1 - p0) / (2.0 * h);
            XYZ d2 = (p1 - p * 2.0 + p0) / (h * h);
            if (normalized)
            {
                d1 = d1 * range;
                d2 = d2 * (range * range);
            }
            Transform t = Transform.Identity;
            t.Origin = p;
            t.BasisX = d1;
            t.BasisY = d2;
            t.BasisZ = d1.CrossProduct(d2);
            return t;
        }

        /// <summary>The raw parameter of the curve point nearest to the point.</summary>
        protected virtual double closestParameter(XYZ point)
        {
            int n = Math.Max(64, segmentCount() * 16);
            double best = _start, bestDistance = double.MaxValue;
            for (int i = 0; i <= n; i++)
            {
                double u = _start + (_end - _start) * i / n;
                double d = pointAt(u).DistanceTo(point);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = u;
                }
            }
            double step = (_end - _start) / n;
            double lo = Math.Max(Math.Min(_start, _end), best - Math.Abs(step)), hi = Math.Min(Math.Max(_start, _end), best + Math.Abs(step));
            for (int i = 0; i < 60; i++)
            {
                double m1 = lo + (hi - lo) / 3.0, m2 = hi - (hi - lo) / 3.0;
                if (pointAt(m1).DistanceTo(point) < pointAt(m2).DistanceTo(point))
                    hi = m2;
                else
                    lo = m1;
            }
            return (lo + hi) / 2.0;
        }

        /// <summary>
        /// Searches only between the stored bounds, even after MakeUnbound, where Revit projects
        /// onto the whole unbound curve.
        /// </summary>
        public IntersectionResult Project(XYZ point)
        {
            double u = closestParameter(point);
            XYZ q = pointAt(u);
            return new IntersectionResult { XYZPoint = q, Parameter = u, Distance = q.DistanceTo(point), UVPoint = new UV(u, 0.0) };
        }

        public double Distance(XYZ point) => Project(point).Distance;

        /// <summary>The raw parameter of a normalized one (0 at the start, 1 at the end).</summary>
        public double ComputeRawParameter(double normalizedParameter) => _start + normalizedParameter * (_end - _start);

        /// <summary>The normalized parameter (0 at the start, 1 at the end) of a raw one.</summary>
        public double ComputeNormalizedParameter(double rawParameter) => Math.Abs(_end - _start) < 1.0e-12 ? 0.0 : (rawParameter - _start) / (_end - _start);

        /// <summary>The pair of nearest points of the two curves (one pair; the bounds flags are honoured as the curves are bound).</summary>
        public void ComputeClosestPoints(Curve otherCurve, bool withinThisCurveBounds, bool withinOtherCurveBounds, bool returnAllGlobalMaxima, out IList<ClosestPointsPairBetweenTwoCurves> resultList)
        {
            IList<XYZ> a = Tessellate(), c = otherCurve.Tessellate();
            XYZ best = null;
            double bestGap = double.MaxValue;
            for (int i = 0; i + 1 < a.Count; i++)
                for (int j = 0; j + 1 < c.Count; j++)
                {
                    XYZ q = closestBetweenSegments(a[i], a[i + 1], c[j], c[j + 1], out double gap);
                    if (gap < bestGap)
                    {
                        bestGap = gap;
                        best = q;
                    }
                }
            resultList = new List<ClosestPointsPairBetweenTwoCurves>();
            if (best == null)
                return;
            double u = closestParameter(best), v = otherCurve.closestParameter(best);
            XYZ pu = pointAt(u), pv = otherCurve.pointAt(v);
            u = closestParameter(pv);
            pu = pointAt(u);
            resultList.Add(new ClosestPointsPairBetweenTwoCurves { XYZPointOnFirstCurve = pu, XYZPointOnSecondCurve = pv, ParameterOnFirstCurve = u, ParameterOnSecondCurve = v, Distance = pu.DistanceTo(pv) });
        }

        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out IntersectionResultArray _);

        /// <summary>
        /// The points the curves share (within 1e-6 ft): UVPoint holds the parameters on this curve
        /// (U) and on the other (V). Collinear lines sharing a piece compare as Equal, Subset,
        /// Superset or Overlap.
        /// </summary>
        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            const double tol = 1.0e-6;
            resultArray = new IntersectionResultArray();
            if (this is Line l1 && curve is Line l2)
            {
                XYZ d1 = l1.Direction, d2 = l2.Direction, w = l1.Origin - l2.Origin;
                double b = d1.DotProduct(d2), dd = d1.DotProduct(w), e = d2.DotProduct(w), denom = 1.0 - b * b;
                if (Math.Abs(denom) < 1.0e-12)
                {
                    if ((w - d2 * e).GetLength() > tol)
                        return SetComparisonResult.Disjoint;
                    if (!IsBound || !curve.IsBound)
                        return SetComparisonResult.Overlap;
                    double a0 = Math.Min(_start, _end), a1 = Math.Max(_start, _end);
                    double t0 = l1.closestParameterUnbounded(curve.GetEndPoint(0)), t1 = l1.closestParameterUnbounded(curve.GetEndPoint(1));
                    double b0 = Math.Min(t0, t1), b1 = Math.Max(t0, t1);
                    double lo = Math.Max(a0, b0), hi = Math.Min(a1, b1);
                    if (lo > hi + tol)
                        return SetComparisonResult.Disjoint;
                    if (hi - lo <= tol)
                    {
                        resultArray.Append(new IntersectionResult { XYZPoint = pointAt(lo), Parameter = lo, UVPoint = new UV(lo, curve.closestParameter(pointAt(lo))) });
                        return SetComparisonResult.Overlap;
                    }
                    bool thisInOther = a0 >= b0 - tol && a1 <= b1 + tol, otherInThis = b0 >= a0 - tol && b1 <= a1 + tol;
                    return thisInOther && otherInThis ? SetComparisonResult.Equal : thisInOther ? SetComparisonResult.Subset : otherInThis ? SetComparisonResult.Superset : SetComparisonResult.Overlap;
                }
                double s = (b * e - dd) / denom, t = (e - b * dd) / denom;
                XYZ p1 = l1.Origin + d1 * s, p2 = l2.Origin + d2 * t;
                if (p1.DistanceTo(p2) > tol || !withinBounds(s, tol) || !curve.withinBounds(t, tol))
                    return SetComparisonResult.Disjoint;
                resultArray.Append(new IntersectionResult { XYZPoint = p1, Parameter = s, UVPoint = new UV(s, t) });
                return SetComparisonResult.Overlap;
            }

            // Curves other than two lines are matched through their tessellation chords and then
            // refined with closestParameter, where Revit intersects the exact geometry.
            IList<XYZ> a = Tessellate(), c = curve.Tessellate();
            var found = new List<XYZ>();
            for (int i = 0; i + 1 < a.Count; i++)
                for (int j = 0; j + 1 < c.Count; j++)
                {
                    XYZ q = closestBetweenSegments(a[i], a[i + 1], c[j], c[j + 1], out double gap);
                    if (gap <= 1.0e-3 * Math.Max(1.0, Length) / Math.Max(1, a.Count) && !found.Any(f => f.DistanceTo(q) < 1.0e-4))
                        found.Add(q);
                }
            foreach (XYZ q in found)
            {
                double u = closestParameter(q), v = curve.closestParameter(q);
                XYZ pu = pointAt(u), pv = curve.pointAt(v);
                if (pu.DistanceTo(pv) <= 1.0e-4)
                    resultArray.Append(new IntersectionResult { XYZPoint = pu, Parameter = u, UVPoint = new UV(u, v) });
            }
            return resultArray.Size > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }

        private bool withinBounds(double u, double tol) => !IsBound || (u >= Math.Min(_start, _end) - tol && u <= Math.Max(_start, _end) + tol);

        private static XYZ closestBetweenSegments(XYZ p1, XYZ q1, XYZ p2, XYZ q2, out double gap)
        {
            XYZ d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            double a = d1.DotProduct(d1), e = d2.DotProduct(d2), f = d2.DotProduct(r);
            double s, t;
            if (a < 1.0e-18 && e < 1.0e-18) { s = t = 0; }
            else if (a < 1.0e-18) { s = 0; t = Math.Max(0, Math.Min(1, f / e)); }
            else
            {
                double c = d1.DotProduct(r);
                if (e < 1.0e-18) { t = 0; s = Math.Max(0, Math.Min(1, -c / a)); }
                else
                {
                    double b = d1.DotProduct(d2), denom = a * e - b * b;
                    s = denom > 1.0e-18 ? Math.Max(0, Math.Min(1, (b * f - c * e) / denom)) : 0;
                    t = (b * s + f) / e;
                    if (t < 0) { t = 0; s = Math.Max(0, Math.Min(1, -c / a)); }
                    else if (t > 1) { t = 1; s = Math.Max(0, Math.Min(1, (b - c) / a)); }
                }
            }
            XYZ c1 = p1 + d1 * s, c2 = p2 + d2 * t;
            gap = c1.DistanceTo(c2);
            return (c1 + c2) / 2.0;
        }
    }
}
