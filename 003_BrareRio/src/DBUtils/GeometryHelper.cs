/*
 * Static geometry helpers for Revit API types that share one tolerance, GEO_EPS. Every vector
 * comparison goes through cosineBetween. The plane routines build on the signed distance n·p −
 * n·o, which drives point and curve projection and line–plane intersection. Polygon area, centroid
 * and Newell normal work on XYZ lists, and the face and curve-loop code reuses them by projecting
 * loops into a face's UV space and treating (U, V) as (X, Y, 0). determineOuterEdges chains
 * determineOuterFaces (ray casts from six bounding-box planes through ReferenceIntersector),
 * per-face largest-loop selection, merging of loops by stable reference strings and duplicate
 * removal, while the remaining methods create divided surfaces and paths or read analytical and
 * floor sketch geometry, several of them changing the document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using static BrareRio.Utils.Math;
using Math = System.Math;
namespace BrareRio.DBUtils
{
  public static class GeometryHelper
  {
    #region Private
    /// <summary>
    /// Serves both as a length tolerance for plane distances and as a cosine tolerance: |cos| &gt;
    /// 1 − 1e-6 accepts angles up to about 0.08° (acos(1 − 1e-6) ≈ 1.4e-3 rad) as parallel, and
    /// |cos| &lt; 1e-6 means within about 1e-6 rad of a right angle.
    /// </summary>
    private const double GEO_EPS = 1e-6;

    /// <summary>
    /// Cosine of the angle between a and b, in [-1, 1] up to rounding. A vector shorter than 1e-12
    /// yields 0, so a zero vector counts as orthogonal to everything and is never parallel,
    /// codirectional or opposite to anything.
    /// </summary>
    private static double cosineBetween(XYZ a, XYZ b)
    {
      var alen = a.GetLength();
      if (alen < 1e-12) return 0;
      var blen = b.GetLength();
      if (blen < 1e-12) return 0;
      return a.DotProduct(b) / (alen * blen);
    }
    /// <summary>
    /// UV version with the same zero-length rule as the XYZ overload.
    /// </summary>
    private static double cosineBetween(UV a, UV b)
    {
      var alen = a.GetLength();
      if (alen < 1e-12) return 0;
      var blen = b.GetLength();
      if (blen < 1e-12) return 0;
      return a.DotProduct(b) / (alen * blen);
    }
    /// <summary>
    /// Sine taken from the length of the cross product, so it is never negative and does not tell θ
    /// from 180° − θ; zero-length input gives 0.
    /// </summary>
    private static double sinusBetween(XYZ a, XYZ b)
    {
      var alen = a.GetLength();
      if (alen < 1e-12) return 0;
      var blen = b.GetLength();
      if (blen < 1e-12) return 0;
      XYZ v = a.CrossProduct(b);
      return v.GetLength() / (alen * blen);
    }
    /// <summary>
    /// A UV cross product is a scalar, hence Math.Abs, which keeps the result non-negative like the
    /// XYZ overload.
    /// </summary>
    private static double sinusBetween(UV a, UV b)
    {
      var alen = a.GetLength();
      if (alen < 1e-12) return 0;
      var blen = b.GetLength();
      if (blen < 1e-12) return 0;
      var sb = a.CrossProduct(b);
      return Math.Abs(sb) / (alen * blen);
    }
    #endregion Private

    #region Planes
    /// <summary>
    /// Signed distance, positive on the side the normal points to. A null plane or point throws;
    /// the three-vector overload below does no null check.
    /// </summary>
    public static double distanceToPlane(Plane plane, XYZ pt)
    {
      if (plane == null || pt == null) throw new ArgumentNullException();

      return distanceToPlane(plane.Origin, plane.Normal, pt);
    }

    /// <summary>
    /// Computes n·pt − n·origin, which is the Euclidean distance only for a unit-length normal and
    /// is otherwise scaled by |n|. Example: origin (0,0,2), normal (0,0,1), pt (5,5,7) gives 7 − 2
    /// = 5.
    /// </summary>
    public static double distanceToPlane(XYZ planeOrigin, XYZ planeNormal, XYZ pt)
    {
      return planeNormal.DotProduct(pt) - planeNormal.DotProduct(planeOrigin);
    }

    /// <summary>
    /// The comparison is strict, so a point exactly tol away is not in the plane.
    /// </summary>
    public static bool liesInPlane(Plane plane, XYZ pt, double tol = GEO_EPS)
    {
      if (plane == null || pt == null) throw new ArgumentNullException();

      return Math.Abs(distanceToPlane(plane, pt)) < tol;
    }
    /// <summary>
    /// Dispatches on the runtime curve type; any type not matched here throws
    /// NotImplementedException.
    /// </summary>
    public static bool liesInPlane(Plane plane, Curve curve)
    {
      if (plane == null || curve == null) throw new ArgumentNullException();

      if (curve is Arc)
      {
        return liesInPlane(plane, curve as Arc);
      }
      else if (curve is Ellipse)
      {
        return liesInPlane(plane, curve as Ellipse);
      }
      else if (curve is HermiteSpline)
      {
        return liesInPlane(plane, curve as HermiteSpline);
      }
      else if (curve is Line)
      {
        return liesInPlane(plane, curve as Line);
      }
      else if (curve is NurbSpline)
      {
        return liesInPlane(plane, curve as NurbSpline);
      }
      else if (curve is CylindricalHelix)
      {
        return liesInPlane(plane, curve as CylindricalHelix);
      }

      throw new NotImplementedException();
    }
    /// <summary>
    /// A line lies in the plane when its direction is perpendicular to the normal and one of its
    /// points, its origin, is on the plane; both tests use GEO_EPS.
    /// </summary>
    public static bool liesInPlane(Plane plane, Line line)
    {
      if (plane == null || line == null) throw new ArgumentNullException();

      return isOrthogonal(plane.Normal, line.Direction)
        && liesInPlane(plane, line.Origin, GEO_EPS);
    }
    /// <summary>
    /// An arc lies in its own plane through its centre, so matching normals (of either sign) plus
    /// the centre on the plane are enough. The ellipse overload below uses the same rule.
    /// </summary>
    public static bool liesInPlane(Plane plane, Arc arc)
    {
      if (plane == null || arc == null) throw new ArgumentNullException();

      return isParallel(plane.Normal, arc.Normal)
        && liesInPlane(plane, arc.Center, GEO_EPS);
    }
    public static bool liesInPlane(Plane plane, Ellipse ellipse)
    {
      if (plane == null || ellipse == null) throw new ArgumentNullException();

      return isParallel(plane.Normal, ellipse.Normal)
        && liesInPlane(plane, ellipse.Center, GEO_EPS);
    }
    /// <summary>
    /// Requires every control point on the plane, plus one sample at normalized parameter 0.5 as an
    /// extra check on the evaluated curve.
    /// </summary>
    public static bool liesInPlane(Plane plane, HermiteSpline spline, double tol = GEO_EPS)
    {
      if (plane == null || spline == null) throw new ArgumentNullException();

      return spline.ControlPoints.All(cpt => liesInPlane(plane, cpt, tol))
        && liesInPlane(plane, spline.Evaluate(0.5, true), tol);
    }
    /// <summary>
    /// Only control points are tested: a NURBS curve with non-negative weights lies in the convex
    /// hull of its control points, so planar control points put the whole curve in the plane.
    /// </summary>
    public static bool liesInPlane(Plane plane, NurbSpline spline, double tol = GEO_EPS)
    {
      if (plane == null || spline == null) throw new ArgumentNullException();

      return spline.CtrlPoints.All(cpt => liesInPlane(plane, cpt, tol));
    }
    /// <summary>
    /// A helix is never treated as lying in a plane; the null check still throws first.
    /// </summary>
    public static bool liesInPlane(Plane plane, CylindricalHelix helix)
    {
      if (plane == null || helix == null) throw new ArgumentNullException();

      return false;
    }

    /// <summary>
    /// Oblique projection of pt along direction onto the plane. Throws when direction is zero or
    /// runs along the plane (orthogonal to its normal), because such a ray would never meet the
    /// plane.
    /// </summary>
    public static XYZ projectIntoPlane(Plane plane, XYZ pt, XYZ direction)
    {
      if (plane == null || pt == null || direction == null) throw new ArgumentNullException();
      if (direction.IsZeroLength() || isOrthogonal(plane.Normal, direction)) throw new ArgumentException(nameof(direction));

      if (liesInPlane(plane, pt, GEO_EPS)) return pt;

      // d equals n·origin, since distanceToPlane of the world origin is −n·origin. The line pt +
      // t·direction meets the plane where n·(pt + t·direction) = d, so t = (d −
      // n·pt)/(n·direction). Example: plane z = 2 with normal (0,0,1), pt (1,1,0), direction
      // (1,0,1): t = 2, result (3,1,2).
      double d = -distanceToPlane(plane, XYZ.Zero);
      double p0_dot_n = pt.DotProduct(plane.Normal);
      double d_dot_n = plane.Normal.DotProduct(direction);

      XYZ ptint = pt + (d - p0_dot_n) / d_dot_n * direction;
      Debug.rvt_assert(liesInPlane(plane, ptint, GEO_EPS));
      return ptint;
    }

    /// <summary>
    /// Orthogonal projection; a null plane or point throws.
    /// </summary>
    public static XYZ orthoProjectIntoPlane(Plane plane, XYZ pt)
    {
      if (plane == null || pt == null)
        throw new ArgumentNullException();
      return orthoProjectIntoPlane(plane.Origin, plane.Normal, pt);
    }
    /// <summary>
    /// A point already within tol of the plane comes back unchanged. Otherwise normal × signed
    /// distance is subtracted, which lands on the plane only for a unit normal. Example: origin
    /// (0,0,0), normal (0,0,1), pt (1,2,5) gives (1,2,0).
    /// </summary>
    public static XYZ orthoProjectIntoPlane(XYZ planeOrigin, XYZ planeNormal, XYZ pt, double tol = GEO_EPS)
    {
      double distPt = distanceToPlane(planeOrigin, planeNormal, pt);
      if (Math.Abs(distPt) < tol)
        return pt;

      XYZ ptProj = pt - planeNormal * distPt;
      return ptProj;
    }

    /// <summary>
    /// Only lines are handled, returned as their two projected end points in order; any other curve
    /// type throws NotImplementedException.
    /// </summary>
    public static System.Collections.Generic.IList<XYZ> orthoProjectIntoPlane(Plane plane, Curve curve)
    {
      if (plane == null || curve == null)
        throw new ArgumentNullException();

      System.Collections.Generic.List<XYZ> projectedPts = new System.Collections.Generic.List<XYZ>();
      if (curve is Line)
      {
        projectedPts.Add(orthoProjectIntoPlane(plane, curve.GetEndPoint(0)));
        projectedPts.Add(orthoProjectIntoPlane(plane, curve.GetEndPoint(1)));
        return projectedPts;
      }
      throw new NotImplementedException();
    }

    /// <summary>
    /// Oblique projection of a whole curve. Returns the input curve itself when it already lies in
    /// the plane, and null when a line runs along the projection direction and would collapse to a
    /// point. Other curves are translated or rebuilt as described below, and anything else throws
    /// ArgumentException.
    /// </summary>
    public static Curve projectIntoPlane(Plane plane, Curve cv, XYZ direction)
    {
      if (plane == null || cv == null || direction == null) throw new ArgumentNullException();
      if (direction.IsZeroLength() || isOrthogonal(plane.Normal, direction)) throw new ArgumentException(nameof(direction));

      // Splines skip the in-plane shortcut, so they are always projected or rejected. Calling
      // liesInPlane(plane, cv) would also throw NotImplementedException for curve types it does
      // not list.
      if (!(cv is HermiteSpline) && !(cv is NurbSpline) && liesInPlane(plane, cv)) return cv;

      if (cv is Line)
      {
        if (isParallel((cv as Line).Direction, direction))
          return null;
        XYZ a = projectIntoPlane(plane, cv.GetEndPoint(0), direction);
        XYZ b = projectIntoPlane(plane, cv.GetEndPoint(1), direction);
        return Line.CreateBound(a, b);
      }

      // Samples the start, the middle (by raw parameter) and the end of the curve. e21 is the unit
      // normal of the plane through those three points; for collinear samples it is zero and never
      // counts as parallel, because cosineBetween returns 0.
      var a1 = cv.GetEndParameter(0);
      var b1 = cv.GetEndParameter(1);
      var mid1 = (b1 + a1) * 0.5;
      var pt1 = cv.Evaluate(a1, false);
      var pt1_mid = cv.Evaluate(mid1, false);
      var pt1_b = cv.Evaluate(b1, false);
      var e21 = (pt1_mid - pt1).CrossProduct(pt1_b - pt1).Normalize();

      // When the projection direction lies along that sample normal, the whole curve is moved by
      // the single translation that carries its midpoint into the plane, which keeps the curve's
      // type.
      if (isParallel(e21, direction))
      {
        var tpt1 = projectIntoPlane(plane, pt1_mid, direction);
        var tt1 = Transform.CreateTranslation(tpt1 - pt1_mid);
        return cv.CreateTransformed(tt1);
      }

      // The arc is rebuilt from its three projected samples. Arc.Create takes the two end points
      // first and then a point on the arc, so the projected start, end and middle go in that
      // order.
      if (cv is Arc)
      {
        var ppt1_b = projectIntoPlane(plane, pt1, direction);
        var ppt1_mid = projectIntoPlane(plane, pt1_mid, direction);
        var ppt1_e = projectIntoPlane(plane, pt1_b, direction);
        var p1ar = Arc.Create(ppt1_b, ppt1_e, ppt1_mid);
        return p1ar;
      }

      throw new ArgumentException("Unsupported curve type.");
    }

    #endregion Planes

    #region Vector Comparison

    /// <summary>
    /// Declared as an extension method, so a.isParallel(b) works on any XYZ. Like every comparison
    /// here, a null argument returns false rather than throwing.
    /// </summary>
    public static bool isParallel(this XYZ a, XYZ b)
    {
      return isParallel(a, b, GEO_EPS);
    }
    /// <summary>
    /// Uses |cos|, so both equal and opposite directions pass. Example: (1,0,0) and (−2,0,0) give
    /// cos = −1, and |cos| = 1 &gt; 1 − tol.
    /// </summary>
    public static bool isParallel(XYZ a, XYZ b, double tol)
    {
      if (a == null || b == null) return false;
      double c = cosineBetween(a, b);
      return (Math.Abs(c) > 1 - tol); // true even if anti-parallel
    }
    public static bool isParallel(UV a, UV b)
    {
      return isParallel(a, b, GEO_EPS);
    }
    public static bool isParallel(UV a, UV b, double tol)
    {
      if (a == null || b == null) return false;
      double c = cosineBetween(a, b);
      return (Math.Abs(c) > 1 - tol); // true even if anti-parallel
    }

    /// <summary>
    /// Unlike isParallel, the cosine itself must be near +1, so (1,0,0) and (−1,0,0) return false
    /// here.
    /// </summary>
    public static bool isCodirectional(XYZ a, XYZ b)
    {
      return isCodirectional(a, b, GEO_EPS);
    }
    public static bool isCodirectional(XYZ a, XYZ b, double tol)
    {
      if (a == null || b == null) return false;
      double c = cosineBetween(a, b);
      return (c > 1 - tol); // true only if co-directional
    }
    public static bool isCodirectional(UV a, UV b)
    {
      return isCodirectional(a, b, GEO_EPS);
    }
    public static bool isCodirectional(UV a, UV b, double tol)
    {
      if (a == null || b == null) return false;
      double c = cosineBetween(a, b);
      return (c > 1 - tol); // true only if co-directional
    }

    /// <summary>
    /// Mirror of isCodirectional: the cosine must lie within tol of −1.
    /// </summary>
    public static bool isOppositeDirection(XYZ a, XYZ b, double tol = GEO_EPS)
    {
      if (a == null || b == null) return false;
      double c = cosineBetween(a, b);
      return (c < -1 + tol); // true only if anti-directional
    }
    public static bool isOppositeDirection(UV a, UV b, double tol = GEO_EPS)
    {
      if (a == null || b == null) return false;
      double c = cosineBetween(a, b);
      return (c < -1 + tol); // true only if anti-directional
    }

    /// <summary>
    /// Orthogonal when |cos| &lt; tol. A zero-length vector passes against any vector, because
    /// cosineBetween returns 0 for it.
    /// </summary>
    public static bool isOrthogonal(XYZ a, XYZ b)
    {
      return isOrthogonal(a, b, GEO_EPS);
    }
    public static bool isOrthogonal(XYZ a, XYZ b, double tol)
    {
      if (a == null || b == null) return false;
      return (Math.Abs(cosineBetween(a, b)) < tol);
    }
    #endregion Vector Comparison

    #region Transformations
    /// <summary>
    /// Rotates by angle (radians) about an axis through the origin. OfVector ignores translation,
    /// so only the direction of vec changes, not its length.
    /// </summary>
    public static XYZ rotateVector(XYZ vec, double angle, XYZ axis)
    {
      if (vec == null || axis == null) throw new ArgumentNullException();

      Transform t = Transform.CreateRotation(axis, angle);
      return t.OfVector(vec);
    }
    #endregion Transformations

    #region Intersection

    /// <summary>
    /// Intersection of the line through pt along direction with the plane; null input throws.
    /// </summary>
    public static XYZ intersect(Plane plane, XYZ pt, XYZ direction)
    {
      if (plane == null || pt == null || direction == null) throw new ArgumentNullException();
      return intersect(plane.Origin, plane.Normal, pt, direction);
    }
    /// <summary>
    /// Same formula as projectIntoPlane, written with d = −n·origin: t = −(n·pt + d)/(n·direction).
    /// Example: origin (0,0,2), normal (0,0,1), pt (1,1,0), direction (0,0,1): d = −2, t = 2,
    /// result (1,1,2). A direction orthogonal to the normal throws InvalidOperationException
    /// instead of dividing by nearly zero.
    /// </summary>
    public static XYZ intersect(XYZ planeOrigin, XYZ planeNormal, XYZ pt, XYZ direction)
    {
      if (isOrthogonal(planeNormal, direction))
      {
        throw new InvalidOperationException("Direction of line must not be orthogonal to plane normal.");
      }
      double d = distanceToPlane(planeOrigin, planeNormal, XYZ.Zero);
      double t = -(planeNormal.DotProduct(pt) + d) / planeNormal.DotProduct(direction);

      XYZ ptint = pt + t * direction;
      return ptint;
    }
    /// <summary>
    /// Intersection of the lines through a0, a1 and through b0, b1 in the plane: the point, its
    /// parameters along a (0 at a0, 1 at a1) and along b, and whether the two segments miss each
    /// other (parallel lines, or a parameter outside [0, 1]). Parallel lines give a null point.
    /// </summary>
    public static (UV, double, double, bool) intersect(UV a0, UV a1, UV b0, UV b1)
    {
      // Solves a0 + t·da = b0 + s·db with scalar 2D cross products: t = (ab × db)/(da × db) and s
      // = (ab × da)/(da × db). Example: a0 (0,0), a1 (2,0), b0 (1,−1), b1 (1,1): denom 4, t = 0.5,
      // s = 0.5, point (1,0), miss false.
      UV da = a1 - a0;
      UV db = b1 - b0;
      double denom = da.CrossProduct(db);
      // The first test compares the sine of the angle between the segments with GEO_EPS,
      // independent of their lengths. The absolute 1e-12 test catches zero-length segments, for
      // which the first product is also zero.
      if (Math.Abs(denom) < GEO_EPS * da.GetLength() * db.GetLength() || Math.Abs(denom) < 1e-12)
        return (null, 0.0, 0.0, true);
      UV ab = b0 - a0;
      double t = ab.CrossProduct(db) / denom;
      double s = ab.CrossProduct(da) / denom;
      // End points count as hits within GEO_EPS, so segments that only touch at an end do not
      // miss.
      bool miss = t < -GEO_EPS || t > 1.0 + GEO_EPS || s < -GEO_EPS || s > 1.0 + GEO_EPS;
      return (a0 + t * da, t, s, miss);
    }
    /// <summary>The foot of the perpendicular from pt onto the line through a and b (a when a and b coincide).</summary>
    public static UV projectOntoLine(UV pt, UV a, UV b)
    {
      UV d = b - a;
      double len2 = d.DotProduct(d);
      if (len2 < 1e-12)
        return a;
      // The foot's parameter is (pt − a)·d / |d|². Example: a (0,0), b (2,0), pt (1,3): d (2,0),
      // dot 2, len2 4, factor 0.5, foot (1,0). The foot can lie outside the segment.
      return a + ((pt - a).DotProduct(d) / len2) * d;
    }
    #endregion Intersection

    #region Polygon
    /// <summary>
    /// Calculate the signed surface area enclosed by the polygon,
    /// measured along the given normal.
    /// </summary>
    public static double calculateSignedAreaOf3DPlanarPolygon(IList<XYZ> polygon, XYZ normal)
    {
      // At least two points are needed; two points give zero area.
      if (polygon == null)
        throw new ArgumentNullException();

      if (polygon.Count < 2)
        throw new ArgumentException("Polygon must have at least two points.");

      List<XYZ> pts = new List<XYZ>(polygon);
      // A closing point is appended only when the input does not already end at its start, so a
      // closed list is not counted twice. The caller's list is copied, not changed.
      bool hasStartAndEndSamePts = pts[0].IsAlmostEqualTo(pts[pts.Count - 1]);
      if (!hasStartAndEndSamePts)
        pts.Add(pts[0]);

      XYZ sum = new XYZ();

      // Half the sum of p_i × p_{i+1} is the vector area of a closed planar polygon. Its component
      // along the unit normal is the signed area, positive for counter-clockwise order seen from
      // the normal's tip. Example: unit square (0,0,0),(1,0,0),(1,1,0),(0,1,0) with normal +Z sums
      // to (0,0,2), area 1.
      for (int i = 0; i < pts.Count - 1; ++i)
        sum += pts[i].CrossProduct(pts[i + 1]);

      // The normal is normalized here, so any non-zero length works; reversing it flips the sign.
      double area = normal.Normalize().DotProduct(sum) / 2;
      return area;
    }

    /// <summary>
    /// Area centroid of a planar polygon in 3D. The input need not be closed; it is copied and
    /// closed the same way as in the area routine.
    /// </summary>
    public static XYZ calculateCenterOfGravityOfPolygon(IList<XYZ> polygon)
    {
      if (polygon == null)
        throw new ArgumentNullException();

      if (polygon.Count < 2)
        throw new ArgumentException("Polygon must have at least two points.");

      List<XYZ> pts = new List<XYZ>(polygon);
      bool hasStartAndEndSamePts = pts[0].IsAlmostEqualTo(pts[pts.Count - 1]);
      if (!hasStartAndEndSamePts)
        pts.Add(pts[0]);

      // The normal comes from calculateSurfaceNormal and the signed area is measured along it, so
      // after the rotation below, where that normal becomes +Z, areaA has the same sign as the 2D
      // sums. A zero area, for example from a degenerate triangle, throws ArgumentException.
      XYZ normal = calculateSurfaceNormal(pts);
      double areaA = calculateSignedAreaOf3DPlanarPolygon(pts, normal);

      if (isZero(areaA))
      {
        throw new ArgumentException("Polygon has a zero area.");
      }

      // Translate and rotate points that lies in the global x-y plane so that their z coordinate is zero
      Transform t2glo = Transform.Identity;
      // Turns the polygon so its normal becomes +Z, rotating about normal × Z by the angle between
      // them. When the normal is along −Z, that cross product would be zero, so a 180° turn about
      // X is used instead. A normal already along +Z keeps the identity.
      if (!isParallel(normal, XYZ.BasisZ))
      {
        // rotate points so that they become paralle to the global x-y plane
        t2glo = Transform.CreateRotation(normal.CrossProduct(XYZ.BasisZ), normal.AngleTo(XYZ.BasisZ));
      }
      else if (!isCodirectional(normal, XYZ.BasisZ))
      {
        // flip as normal is antiparallel to the global z-direction
        t2glo = Transform.CreateRotation(XYZ.BasisX, Math.PI);
      }

      List<XYZ> pts_z0 = new List<XYZ>();
      foreach (XYZ pt in pts)
      {
        XYZ noOffsetPt = t2glo.OfPoint(pt);
        pts_z0.Add(noOffsetPt);
      }

      // calculate center of gravity
      double xSum = 0;
      double ySum = 0;
      // Shoelace centroid: Cx = Σ(x_i + x_{i+1})·c_i / (6A), and Cy likewise, with c_i =
      // x_i·y_{i+1} − x_{i+1}·y_i. Example: triangle (0,0),(3,0),(0,3) with A = 4.5: the only
      // non-zero c is 9, both sums are 27, centroid (1,1).
      for (int i = 0; i < pts_z0.Count - 1; ++i)
      {
        double x0 = pts_z0[i].X;
        double y0 = pts_z0[i].Y;
        double x1 = pts_z0[i + 1].X;
        double y1 = pts_z0[i + 1].Y;
        xSum += (x0 + x1) * (x0 * y1 - x1 * y0);
        ySum += (y0 + y1) * (x0 * y1 - x1 * y0);
      }
      xSum /= (6.0 * areaA);
      ySum /= (6.0 * areaA);

      // After the rotation, all points of a planar polygon share one z, which is taken from the
      // first point. The inverse transform then maps the 2D centroid back into the polygon's
      // plane.
      XYZ cog = new XYZ(xSum, ySum, pts_z0.First().Z);
      cog = t2glo.Inverse.OfPoint(cog);
      return cog;
    }
    #endregion Polygon

    #region Face
    /// <summary>
    /// Outer boundary edges of an element. Collects the faces hit first from the bounding-box
    /// planes, takes each face's largest edge loop, merges loops that share an edge, keeps the
    /// merged loop with the largest bounding-box diagonal and drops repeated edges. doc needs a 3D
    /// view, and the result is an empty list when no loop is found.
    /// </summary>
    public static System.Collections.Generic.IList<Edge> determineOuterEdges(
      Document doc,
      Element element,
      GeometryElement geomElem)
    {
      if (doc == null || element == null)
        throw new ArgumentNullException();

      System.Collections.Generic.List<Edge> outerEdges = new System.Collections.Generic.List<Edge>();

      System.Collections.Generic.IList<Face> outerFaces = determineOuterFaces(doc, element, geomElem);
      System.Collections.Generic.IList<System.Collections.Generic.IList<Edge>> foundEdgeLoops = new System.Collections.Generic.List<System.Collections.Generic.IList<Edge>>();
      foreach (Face fac in outerFaces)
      {
        // Faces whose largest loop is empty are left out of the merge.
        System.Collections.Generic.IList<Edge> edgLoop = determineOuterEdges(fac);
        if (edgLoop.Count > 0)
          foundEdgeLoops.Add(edgLoop);
      }

      System.Collections.Generic.IList<System.Collections.Generic.IList<Edge>> edgeLoops = makeEdgeLoops(foundEdgeLoops, doc);

      // A null result from derermineOuterEdgeLoop becomes an empty list before duplicates are
      // removed.
      outerEdges = removeDuplicatedEdges(derermineOuterEdgeLoop(edgeLoops) ?? new System.Collections.Generic.List<Edge>(), doc);

      return outerEdges;
    }
    /// <summary>
    /// Keeps, in order, the first occurrence of each edge and skips later edges equal to it by
    /// stable reference. Merged loops hold repeats because makeEdgeLoops appends whole loops.
    /// Example: [e1, e2, e1'] with e1' equal to e1 gives [e1, e2]. Cost is quadratic in the edge
    /// count, and each test converts two references to strings.
    /// </summary>
    private static List<Edge> removeDuplicatedEdges(System.Collections.Generic.IList<Edge> edgeLoop, Document revitDoc)
    {
      List<Edge> duplEdges = new List<Edge>();
      List<int> dupListIdx = new List<int>();

      for (var i = 0; i < edgeLoop.Count; i++)
      {
        if (dupListIdx.Contains(i))
          continue;

        for (var j = 0; j < edgeLoop.Count; j++)
        {
          if (i == j)
            continue;
          if (isEqual(edgeLoop[i], edgeLoop[j], revitDoc))
          {
            dupListIdx.Add(j);
          }
        }

        duplEdges.Add(edgeLoop[i]);
      }

      return duplEdges;
    }
    /// <summary>
    /// Grows an axis-aligned Outline from the tessellated points of each non-empty loop and returns
    /// the loop whose outline has the longest diagonal, a size measure that does not need planar
    /// loops. On a tie the earlier loop is kept, because isGreater must hold to replace it.
    /// </summary>
    private static IList<Edge> derermineOuterEdgeLoop(System.Collections.Generic.IList<System.Collections.Generic.IList<Edge>> edgeLoops)
    {
      System.Collections.Generic.List<Outline> outlines = new System.Collections.Generic.List<Outline>();
      foreach (System.Collections.Generic.IList<Edge> edgeLoop in edgeLoops)
      {
        if (edgeLoop.Count > 0)
        {
          System.Collections.Generic.IList<XYZ> pts = edgeLoop[0].Tessellate();
          Outline outline = new Outline(pts[0], pts[0]);
          // Each pass adds the points of edge i, then tessellates edge i + 1 for the next pass.
          for (int i = 0; i < edgeLoop.Count - 1; i++)
          {
            foreach (XYZ pt in pts)
            {
              outline.AddPoint(pt);
            }
            pts = edgeLoop[i + 1].Tessellate();
          }
          outlines.Add(outline);
        }
      }

      double maxDiagonal = double.NegativeInfinity;
      int idxMax = -1;
      for (int i = 0; i < outlines.Count; i++)
      {
        double diag = outlines[i].GetDiagonalLength();
        if (isGreater(diag, maxDiagonal))
        {
          maxDiagonal = diag;
          idxMax = i;
        }
      }

      // With no outline at all, idxMax stays −1, the assertion fires and null is returned.
      if (idxMax >= 0 && idxMax < edgeLoops.Count)
        return edgeLoops[idxMax];

      Debug.rvt_assert(false);
      return null;
    }

    /// <summary>
    /// Merges loops that share at least one edge. In each pass, a loop with an edge already present
    /// in a collected group has all its edges appended to that group; the group list is the
    /// caller's own list object, so it changes in place. Otherwise the loop starts a new group.
    /// Example: loops A, C, B where only B touches both: pass one gives [A+B, C], pass two merges C
    /// into it.
    /// </summary>
    private static IList<System.Collections.Generic.IList<Edge>> makeEdgeLoops(System.Collections.Generic.IList<System.Collections.Generic.IList<Edge>> originalEdges, Document revitDoc, int nIter = 2)
    {
      System.Collections.Generic.IList<System.Collections.Generic.IList<Edge>> finalEdges = new System.Collections.Generic.List<System.Collections.Generic.IList<Edge>>();

      System.Collections.Generic.IList<System.Collections.Generic.IList<Edge>> nextEdges = originalEdges;
      for (int i = 0; i < nIter; i++)
      {
        finalEdges = new System.Collections.Generic.List<System.Collections.Generic.IList<Edge>>();
        for (int k = 0; k < nextEdges.Count; k++)
        {
          bool notfound = true;
          foreach (Edge edg in nextEdges[k])
          {
            int idx;
            // −1 excludes no group; idx receives the first group holding an equal edge.
            if (isInEdgeSet(finalEdges, -1, edg, revitDoc, out idx))
            {
              foreach (Edge edg2 in nextEdges[k])
              {
                finalEdges[idx].Add(edg2);
              }
              notfound = false;
              break;
            }
          }
          if (notfound)
            finalEdges.Add(nextEdges[k]);
        }

        nextEdges = finalEdges;
      }
      return finalEdges;
    }

    /// <summary>
    /// True when any edge in the list equals tEdge by stable reference string.
    /// </summary>
    private static bool isInEdgeSet(System.Collections.Generic.IList<Edge> edges, Edge tEdge, Document revitDoc)
    {
      foreach (Edge edge in edges)
      {
        if (isEqual(edge, tEdge, revitDoc))
          return true;
      }
      return false;
    }
    /// <summary>
    /// Searches every loop except the one at idxIgnore and reports the index of the first loop
    /// holding an edge equal to tEdge, or −1.
    /// </summary>
    private static bool isInEdgeSet(System.Collections.Generic.IList<System.Collections.Generic.IList<Edge>> edges, int idxIgnore, Edge tEdge, Document revitDoc, out int idxLoop)
    {
      for (int i = 0; i < edges.Count; i++)
      {
        if (i != idxIgnore)
        {
          foreach (Edge edge in edges[i])
          {
            if (isEqual(edge, tEdge, revitDoc))
            {
              idxLoop = i;
              return true;
            }
          }
        }
      }
      idxLoop = -1;
      return false;
    }

    /// <summary>
    /// Two edges are equal when their references give the same stable representation string in
    /// revitDoc. Geometrically coincident edges with different references are not equal. Both edges
    /// need a non-null Reference.
    /// </summary>
    private static bool isEqual(Edge edg01, Edge edg02, Document revitDoc)
    {
      return (edg01.Reference.ConvertToStableRepresentation(revitDoc) == edg02.Reference.ConvertToStableRepresentation(revitDoc));
    }

    /// <summary>
    /// Largest loop of one face. A single loop is returned as is. With several, each loop is
    /// tessellated, projected into the face's UV space and compared by polygon area, so the choice
    /// also works on curved faces. No loops, or a point that cannot be projected, asserts and
    /// returns an empty list.
    /// </summary>
    public static System.Collections.Generic.IList<Edge> determineOuterEdges(Face edgFace)
    {
      System.Collections.Generic.IList<Edge> edges = new System.Collections.Generic.List<Edge>();

      EdgeArrayArray edgArrs = edgFace.EdgeLoops;
      if (edgArrs.Size <= 0)
      {
        Debug.rvt_assert(false);
        return edges;
      }
      if (edgArrs.Size == 1)
      {
        foreach (Edge edg in edgArrs[0])
        {
          edges.Add(edg);
        }
      }
      else
      {
        double maxArea = double.NegativeInfinity;
        EdgeArray maxAreaEdgArr = null;

        foreach (EdgeArray edgArr in edgArrs)
        {
          System.Collections.Generic.List<XYZ> pts = new System.Collections.Generic.List<XYZ>();
          System.Collections.Generic.IList<Curve> contiguousCurves = new System.Collections.Generic.List<Curve>();
          foreach (Edge edg in edgArr)
          {
            contiguousCurves.Add(edg.AsCurve());
          }
          // The curves pass through CurveGeometryHelper.makeContiguous with tolerance 1e-9 before
          // tessellation, and the area below depends on the resulting point order following the
          // loop.
          contiguousCurves = CurveGeometryHelper.makeContiguous(contiguousCurves, 1e-9);

          foreach (Curve curve in contiguousCurves)
          {
            pts.AddRange(curve.Tessellate());
          }

          System.Collections.Generic.List<UV> paramPts;
          if (!project2face(edgFace, pts, out paramPts))
          {
            Debug.rvt_assert(false);
            return edges;
          }
          System.Collections.Generic.List<XYZ> pts3D = new System.Collections.Generic.List<XYZ>();
          // UV values become x and y with z 0, so the 3D area routine with normal +Z measures area
          // in parameter space; the absolute value ignores loop orientation.
          foreach (UV uv in paramPts)
          {
            pts3D.Add(new XYZ(uv.U, uv.V, 0));
          }

          double eArea = Math.Abs(calculateSignedAreaOf3DPlanarPolygon(pts3D, XYZ.BasisZ));
          if (eArea > maxArea)
          {
            maxArea = eArea;
            maxAreaEdgArr = edgArr;
          }
        }
        // On a tie the first loop stays, because the comparison is strict.
        foreach (Edge edg in maxAreaEdgArr)
        {
          edges.Add(edg);
        }
      }

      return edges;
    }

    /// <summary>
    /// Projects each point with Face.Project and keeps the UV of each success. Returns true only
    /// when every point projected; on false, paramPts is shorter than points and the indices no
    /// longer line up.
    /// </summary>
    public static bool project2face(Face tFace, System.Collections.Generic.List<XYZ> points, out System.Collections.Generic.List<UV> paramPts)
    {
      paramPts = new System.Collections.Generic.List<UV>();
      foreach (XYZ pt in points)
      {
        IntersectionResult pr_res = tFace.Project(pt);
        if (pr_res != null)
        {
          paramPts.Add(pr_res.UVPoint);
        }
      }
      return (paramPts.Count == points.Count);
    }

    /// <summary>
    /// Faces from geomElem that are the first surface hit by a ray from at least one of six planes
    /// through the element's bounding box in the first 3D view: x, y and z planes through Min and
    /// through Max. Throws when doc has no 3D view.
    /// </summary>
    public static System.Collections.Generic.IList<Face> determineOuterFaces(Document doc, Element element, GeometryElement geomElem)
    {
      if (doc == null || element == null)
        throw new ArgumentNullException();

      FaceCollector fc = new FaceCollector();
      fc.setConvertFromSymbolToInstanceCoordinates(true);

      System.Collections.Generic.IList<GeometryObject> objects = fc.collectGeometryObjects(geomElem);
      View3D view = BrareRio.Utils.ViewHelper.getFirstView<View3D>(doc);
      if (view == null)
        throw new InvalidOperationException("Failed to determine 3d view.");

      Plane[] boundaryPlanes = new Plane[6];
      BoundingBoxXYZ bbox = element.get_BoundingBox(view);
      boundaryPlanes[0] = Plane.CreateByNormalAndOrigin(XYZ.BasisX, bbox.Min);
      boundaryPlanes[1] = Plane.CreateByNormalAndOrigin(XYZ.BasisY, bbox.Min);
      boundaryPlanes[2] = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, bbox.Min);
      boundaryPlanes[3] = Plane.CreateByNormalAndOrigin(XYZ.BasisX, bbox.Max);
      boundaryPlanes[4] = Plane.CreateByNormalAndOrigin(XYZ.BasisY, bbox.Max);
      boundaryPlanes[5] = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, bbox.Max);

      System.Collections.Generic.List<Face> outerFaces = new System.Collections.Generic.List<Face>();
      foreach (var obj in objects)
      {
        // A collected object that is not a face asserts and is skipped.
        Face tFace = obj as Face;
        Debug.rvt_assert(tFace != null);
        if (tFace == null)
          continue;

        foreach (var boundaryPlane in boundaryPlanes)
        {
          // One plane that sees the face is enough, and the break keeps the face from being added
          // twice.
          if (isNearesIntersectedFace(doc, view, element, boundaryPlane, tFace))
          {
            outerFaces.Add(tFace);
            break;
          }
        }
      }

      return outerFaces;
    }
    /// <summary>
    /// Planar-face test: picks a point on the face, casts a ray from the spot where the line
    /// through that point along the face normal meets the bounding plane, and returns true when
    /// this face is among the nearest of the element's faces hit by that ray. A face without a
    /// Reference, or one perpendicular to the plane, returns false.
    /// </summary>
    private static bool isNearesIntersectedFaceLinear(Document doc, View3D view, Element element, Plane boundingPlane, PlanarFace face)
    {
      if (face.Reference == null)
        return false;

      if (isOrthogonal(boundingPlane.Normal, face.FaceNormal))
        return false;

      XYZ testPt = null;

      // do some check if default face evaluation works, otherwise test some other points
      UV uvPt = null;
      // The test point is the centre of the face's UV bounding box; if that fails, the failure is
      // logged and the face origin is used.
      try
      {
        BoundingBoxUV bbox = face.GetBoundingBox();
        double uvPt_U = bbox.Min.U + System.Math.Abs(bbox.Max.U - bbox.Min.U) * 0.5;
        double uvPt_V = bbox.Min.V + System.Math.Abs(bbox.Max.V - bbox.Min.V) * 0.5;

        uvPt = new UV(uvPt_U, uvPt_V);
        testPt = face.Evaluate(uvPt);
      }
      catch (Exception e)
      {
        Debug.rvt_assert(false);
        Application.Instance.logError("Failed to determine center of face.", e);
        testPt = face.Origin;
      }

      // The box centre can fall outside a face with holes or a non-rectangular outline. In that
      // case the origin is tried if it projects inside the face, else a point from triangulation.
      if (!face.IsInside(uvPt))
      {
        IntersectionResult iresults = face.Project(face.Origin);
        if (iresults != null && face.IsInside(iresults.UVPoint))
        {
          testPt = face.Origin;
        }
        else
        {
          testPt = getPointOnFace(face);
        }
      }

      // A face point already on the bounding plane lies on the element's boundary, so no ray is
      // needed.
      if (liesInPlane(boundingPlane, testPt, GEO_EPS))
        return true;

      // intPt1 is on the plane, so testPt − intPt1 points from the plane towards the face along ±
      // the face normal.
      XYZ intPt1 = intersect(boundingPlane, testPt, face.FaceNormal);

      XYZ toClostPlanePointDir = (testPt - intPt1).Normalize();
      Debug.rvt_assert(!toClostPlanePointDir.IsZeroLength());

      // The intersector sees only this element's faces in the view. Among the hits, those with the
      // smallest absolute proximity are kept, with ties judged by isEqual from
      // BrareRio.Utils.Math, so several faces at the same distance all count as nearest.
      ReferenceIntersector ri = new ReferenceIntersector(element.Id, FindReferenceTarget.Face, view);
      IList<ReferenceWithContext> interesectsRef = ri.Find(intPt1, toClostPlanePointDir);
      double proximity = double.PositiveInfinity;
      System.Collections.Generic.List<Reference> interesectsRefProximal = new System.Collections.Generic.List<Reference>();
      foreach (var i in interesectsRef)
      {
        double proximity01 = Math.Abs(i.Proximity);
        if (isLess(proximity01, proximity))
        {
          proximity = proximity01;
          interesectsRefProximal.Clear();
          interesectsRefProximal.Add(i.GetReference());
          continue;
        }
        if (BrareRio.Utils.Math.isEqual(proximity01, proximity))
        {
          interesectsRefProximal.Add(i.GetReference());
        }
      }

      // A match is a substring test between stable representation strings, not an equality test.
      string check = face.Reference.ConvertToStableRepresentation(doc);
      foreach (Reference refer in interesectsRefProximal)
      {
        if (refer.ConvertToStableRepresentation(doc).Contains(check))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Same ray test for curved faces. The normal is computed at the UV box centre, or at (0,0) if
    /// the box fails, even when the test point comes from a fallback; a normal perpendicular to the
    /// plane returns false.
    /// </summary>
    private static bool isNearesIntersectedFaceNonLinear(Document doc, View3D view, Element element, Plane boundingPlane, Face face)
    {
      if (face.Reference == null)
        return false;

      UV uvPt = null;
      try
      {
        BoundingBoxUV bbox = face.GetBoundingBox();
        double uvPt_U = bbox.Min.U + System.Math.Abs(bbox.Max.U - bbox.Min.U) * 0.5;
        double uvPt_V = bbox.Min.V + System.Math.Abs(bbox.Max.V - bbox.Min.V) * 0.5;
        uvPt = new UV(uvPt_U, uvPt_V);
      }
      catch (Exception e)
      {
        Debug.rvt_assert(false);
        Application.Instance.logError("Failed to determine center of face.", e);
        uvPt = new UV();
      }

      XYZ testPt;
      // Fallback order for the test point: the UV box centre, then UV (0,0), then a triangulation
      // point from getPointOnFace, which may be null.
      if (!face.IsInside(uvPt))
      {
        if (face.IsInside(UV.Zero))
        {
          testPt = face.Evaluate(UV.Zero);
        }
        else
        {
          testPt = getPointOnFace(face);
        }
      }
      else
      {
        testPt = face.Evaluate(uvPt);
      }

      XYZ fn = face.ComputeNormal(uvPt);
      if (isOrthogonal(boundingPlane.Normal, fn))
        return false;

      if (liesInPlane(boundingPlane, testPt, GEO_EPS))
        return true;

      XYZ intPt1 = intersect(boundingPlane, testPt, fn);
      XYZ toClostPlanePointDir = (testPt - intPt1).Normalize();
      Debug.rvt_assert(!toClostPlanePointDir.IsZeroLength());

      ReferenceIntersector ri = new ReferenceIntersector(element.Id, FindReferenceTarget.Face, view);
      IList<ReferenceWithContext> interesectsRef = ri.Find(intPt1, toClostPlanePointDir);
      double proximity = double.PositiveInfinity;
      System.Collections.Generic.List<Reference> interesectsRefProximal = new System.Collections.Generic.List<Reference>();
      foreach (var i in interesectsRef)
      {
        double proximity01 = Math.Abs(i.Proximity);
        if (isLess(proximity01, proximity))
        {
          proximity = proximity01;
          interesectsRefProximal.Clear();
          interesectsRefProximal.Add(i.GetReference());
          continue;
        }
        if (BrareRio.Utils.Math.isEqual(proximity01, proximity))
        {
          interesectsRefProximal.Add(i.GetReference());
        }
      }

      string check = face.Reference.ConvertToStableRepresentation(doc);
      foreach (Reference refer in interesectsRefProximal)
      {
        if (refer.ConvertToStableRepresentation(doc).Contains(check))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Dispatches on the exact runtime type, so subclasses do not match. Planar faces use the face
    /// normal; ruled, cylindrical and Hermite faces use the normal at a sample point; any other
    /// face type asserts and returns false.
    /// </summary>
    public static bool isNearesIntersectedFace(Document doc, View3D view, Element element, Plane boundingPlane, Face face)
    {
      if (face.GetType() == typeof(PlanarFace))
      {
        return isNearesIntersectedFaceLinear(doc, view, element, boundingPlane, face as PlanarFace);
      }
      if (face.GetType() == typeof(RuledFace) || face.GetType() == typeof(CylindricalFace) || face.GetType() == typeof(HermiteFace))
      {
        return isNearesIntersectedFaceNonLinear(doc, view, element, boundingPlane, face);
      }
      Debug.rvt_assert(false);
      return false;
    }

    /// <summary>
    /// Evaluates the UV found by getParametricPointOnFace at triangulation level LoD; returns null
    /// when none is found.
    /// </summary>
    public static XYZ getPointOnFace(Face tFace, double LoD = 0.3)
    {
      UV uv = getParametricPointOnFace(tFace, LoD);
      if (uv != null)
        return tFace.Evaluate(uv);
      return null;
    }
    /// <summary>
    /// Triangulates the face and returns the UV of the first triangle centroid that projects inside
    /// it. The centroid comes from calculateCenterOfGravityOfPolygon, which throws on a zero-area
    /// triangle. Asserts and returns null if no triangle yields an inside point.
    /// </summary>
    public static UV getParametricPointOnFace(Face tFace, double LoD = 0.1)
    {
      Mesh tMesh = tFace.Triangulate(LoD);
      int nTris = tMesh.NumTriangles;
      if (nTris > 0)
      {
        for (int i = 0; i < nTris; i++)
        {
          MeshTriangle mt = tMesh.get_Triangle(i);
          System.Collections.Generic.IList<XYZ> pts = new System.Collections.Generic.List<XYZ> { mt.get_Vertex(0), mt.get_Vertex(1), mt.get_Vertex(2) };
          // always evaluate for current LoD for a valid parametric point
          XYZ tGCen = calculateCenterOfGravityOfPolygon(pts);
          IntersectionResult project_res = tFace.Project(tGCen);
          if (project_res != null && project_res.UVPoint != null)
          {
            if (tFace.IsInside(project_res.UVPoint))
              return project_res.UVPoint;
          }
        }
      }
      Debug.rvt_assert(false, "Not any Point on the face was found!");
      return null;
    }

    /// <summary>
    /// Centre of the face's UV bounding box, not its area centroid; on faces with holes or curved
    /// outlines it can lie outside the face.
    /// </summary>
    public static UV calculateFaceCoG(Face tFace)
    {
      var bBox = tFace.GetBoundingBox();
      var bMin = bBox.Min;
      var bMax = bBox.Max;
      var newUu = bMin.U + Math.Abs(bMax.U - bMin.U) * 0.5;
      var newVv = bMin.V + Math.Abs(bMax.V - bMin.V) * 0.5;

      return new UV(newUu, newVv);
    }

    #endregion Face


    #region Node Facilities

    /// <summary>
    /// Unit normal of a point list; fewer than three points throws. The list is reduced to the
    /// three points returned by CurveGeometryHelper.findThreeNoncollinearPoints, and XYZ.Zero comes
    /// back when that helper returns null. The sign of the normal follows the order of those three
    /// points.
    /// </summary>
    public static XYZ calculateSurfaceNormal(IList<XYZ> points)
    {
      if (points == null)
        throw new ArgumentNullException();

      System.Collections.Generic.IList<XYZ> calculationPoints = points;
      int nPts = calculationPoints.Count;
      Debug.rvt_assert((nPts > 2));
      if (nPts <= 2)
        throw new ArgumentException("Polygon must have at least three points");

      // polygon may be a planar curve loop
      const bool checkCollinear = true;
      if (checkCollinear)
      {
        var noncoll_idx = CurveGeometryHelper.findThreeNoncollinearPoints(calculationPoints);
        if (noncoll_idx == null)
          return XYZ.Zero;
        calculationPoints = new System.Collections.Generic.List<XYZ> { noncoll_idx.Item1, noncoll_idx.Item2, noncoll_idx.Item3 };
        nPts = calculationPoints.Count;
      }

      // Newell's method on those points. normalizeVector retries with the vector scaled by 10000
      // when plain normalization yields zero length.
      var normal = normalByNewellMethod(calculationPoints);
      normal = normalizeVector(normal, 10000);

      // maybe all points lie on straight line:
      if (!checkCollinear && normal.IsZeroLength())
      {
        var noncoll_idx = CurveGeometryHelper.findThreeNoncollinearPoints(calculationPoints);
        if (noncoll_idx != null)
        {
          var pp = new System.Collections.Generic.List<XYZ>(3) { noncoll_idx.Item1, noncoll_idx.Item2, noncoll_idx.Item3 };
          normal = calculateSurfaceNormal(pp);
        }
      }

      return normal;
    }

    /// <summary>
    /// Newell normal: each edge p_i → p_{i+1}, wrapping at the end, adds its projected-area terms.
    /// The result is perpendicular to a planar polygon, has twice its area as length, and points so
    /// that the order is counter-clockwise seen from its tip. Example: (0,0,0),(1,0,0),(0,1,0)
    /// gives (0,0,1).
    /// </summary>
    private static XYZ normalByNewellMethod(System.Collections.Generic.IList<XYZ> calculationPoints)
    {
      int nPts = calculationPoints.Count;
      double nx = 0, ny = 0, nz = 0;
      for (int i = 0; i < nPts; i++)
      {
        XYZ p1 = calculationPoints[i];
        XYZ p2 = calculationPoints[(i + 1) % nPts];
        nx += (p1.Y - p2.Y) * (p1.Z + p2.Z);
        ny += (p1.Z - p2.Z) * (p1.X + p2.X);
        nz += (p1.X - p2.X) * (p1.Y + p2.Y);
      }
      return new XYZ(nx, ny, nz);
    }

    /// <summary>
    /// Normalizes vec. When Normalize yields a zero-length result, the vector is scaled by fac and
    /// normalized by hand. If that length still compares equal to zero by isEqual, the method
    /// asserts and returns the zero result.
    /// </summary>
    public static XYZ normalizeVector(XYZ vec, double fac = 10000)
    {
      XYZ normalVec = vec.Normalize();
      if (normalVec.IsZeroLength())
      {
        vec *= fac;
        var len = Math.Sqrt(vec.X * vec.X + vec.Y * vec.Y + vec.Z * vec.Z);
        if (BrareRio.Utils.Math.isEqual(len, 0))
        {
          Debug.rvt_assert(false, "Error calculating normalizeVector() -> len==0.0");
          return normalVec;
        }
        normalVec = new XYZ(vec.X / len, vec.Y / len, vec.Z / len);
      }
      return normalVec;
    }
    /// <summary>
    /// UV counterpart with the same fallback.
    /// </summary>
    public static UV normalizeVector(UV vec, double fac = 10000)
    {
      UV normalVec = vec.Normalize();
      if (normalVec.IsZeroLength())
      {
        vec *= fac;
        var len = Math.Sqrt(vec.U * vec.U + vec.V * vec.V);
        if (BrareRio.Utils.Math.isEqual(len, 0))
        {
          Debug.rvt_assert(false, "Error calculating normalizeVector() -> len==0.0");
          return normalVec;
        }
        normalVec = new UV(vec.U / len, vec.V / len);
      }
      return normalVec;
    }

    #endregion Node Facilities

    #region Dividable Stuff

    /// <summary>
    /// Loop with the largest absolute 3D polygon area. A single loop is returned without checks; an
    /// empty array throws ArgumentException and an unbound curve throws InvalidOperationException.
    /// On a tie the first loop stays.
    /// </summary>
    public static CurveArray determineLargestAreaLoop(CurveArrArray loops)
    {
      if (loops == null)
        throw new ArgumentNullException();

      if (loops.IsEmpty)
        throw new ArgumentException();

      if (loops.Size == 1)
        return loops[0];

      double maxArea = double.NegativeInfinity;
      CurveArray outerLoop = null;

      foreach (CurveArray curveLoop in loops)
      {
        System.Collections.Generic.List<XYZ> pts = new System.Collections.Generic.List<XYZ>();
        foreach (Curve curve in curveLoop)
        {
          if (!curve.IsBound)
          {
            throw new InvalidOperationException("Unbound curve found.");
          }
          // Each curve contributes all its tessellation points except the last, which for a
          // contiguous loop is the next curve's first point; the area routine closes the polygon
          // itself.
          System.Collections.Generic.IList<XYZ> tesp = curve.Tessellate();
          for (int i = 0; i < tesp.Count - 1; i++)
          {
            pts.Add(tesp[i]);
          }
        }

        // Unlike determineOuterEdges(Face), this works on 3D points with a normal taken from the
        // loop itself, so the loop must be planar.
        var loopNormal = calculateSurfaceNormal(pts);
        var area = Math.Abs(calculateSignedAreaOf3DPlanarPolygon(pts, loopNormal));

        if (area > maxArea)
        {
          outerLoop = curveLoop;
          maxArea = area;
        }
      }

      Debug.rvt_assert(outerLoop != null);
      return outerLoop;
    }

    /// <summary>
    /// Counts objects by enumerating the geometry element on every call.
    /// </summary>
    public static int getPrimitiveCount(GeometryElement geometry)
    {
      if (geometry == null)
        throw new ArgumentNullException();

      int primitiveCount = 0;
      foreach (GeometryObject obj in geometry)
      {
        Debug.rvt_assert(obj != null);
        ++primitiveCount;
      }
      return primitiveCount;
    }

    /// <summary>
    /// Returns the single GeometryInstance when geometry consists of exactly one object and that
    /// object is an instance; otherwise null.
    /// </summary>
    public static GeometryInstance getStandaloneGeometryInstance(GeometryElement geometry)
    {
      if (geometry == null)
        throw new ArgumentNullException();

      if (!isStandaloneGeometry(geometry))
        return null;

      return getGeometryObjectAt(geometry, 0) as GeometryInstance;
    }

    private static bool isStandaloneGeometry(GeometryElement geometry)
    {
      if (geometry == null)
        throw new ArgumentNullException();

      //1. Check that the number of primitives is 1. Remember that
      //empty primitives can always appear in the list.
      if (getPrimitiveCount(geometry) != 1)
        return false;

      //2. Check that the first element is a geometry instance (CAD import or inplace family).
      return getGeometryObjectAt(geometry, 0) is GeometryInstance;
    }

    /// <summary>
    /// Zero-based access by enumeration. The range check enumerates once more to count, so each
    /// call is linear in the object count.
    /// </summary>
    private static GeometryObject getGeometryObjectAt(GeometryElement geometry, int n)
    {
      if (geometry == null)
        throw new ArgumentNullException();

      if (n < 0 || n >= getPrimitiveCount(geometry))
        throw new ArgumentOutOfRangeException();

      int numPrimitives = 0;
      foreach (GeometryObject obj in geometry)
      {
        if (numPrimitives == n)
          return obj;
        ++numPrimitives;
      }

      throw new ArgumentOutOfRangeException();
    }
    #endregion Dividable Stuff

    #region Dividable

    /// <summary>
    /// Creates a DividedSurface on the face, or on extRef when the face has no Reference, with a
    /// fixed number of divisions in U and V, centre-justified, and the last two rule arguments
    /// zero. Creating it changes revitDoc, so a transaction must be open.
    /// </summary>
    public static DividedSurface creatDividedSurfaceFromFace(Document revitDoc, Face tFace, int uNumber = 10, int vNumber = 10, Reference extRef = null)
    {
      if (tFace == null)
        throw new ArgumentNullException();

      Reference faceRef = tFace.Reference ?? extRef;

      if (faceRef == null)
        throw new ArgumentException("Cannot get face reference");

      DividedSurface dividedSurface = Autodesk.Revit.DB.DividedSurface.Create(revitDoc, faceRef);

      // Set spacing integer and distance rules
      // Use fixed number
      SpacingRule uRule = dividedSurface.USpacingRule;
      uRule.SetLayoutFixedNumber(uNumber, SpacingRuleJustification.Center, 0, 0);

      SpacingRule vRule = dividedSurface.VSpacingRule;
      vRule.SetLayoutFixedNumber(vNumber, SpacingRuleJustification.Center, 0, 0);

      return dividedSurface;
    }

    /// <summary>
    /// Same creation, but with maximum-spacing rules of uDistance and vDistance, so the number of
    /// divisions follows the face size. This overload requires the face's own Reference.
    /// </summary>
    public static DividedSurface creatDividedSurfaceFromFace(Document revitDoc, Face tFace, double uDistance, double vDistance)
    {
      if (tFace == null)
        throw new ArgumentNullException();

      if (tFace.Reference == null)
        throw new ArgumentException("Cannot get face reference");

      DividedSurface dividedSurface = Autodesk.Revit.DB.DividedSurface.Create(revitDoc, tFace.Reference);

      // Set spacing distance rules
      // Use maximum spacing
      SpacingRule uRule = dividedSurface.USpacingRule;
      uRule.SetLayoutMaximumSpacing(uDistance, SpacingRuleJustification.Center, 0, 0);

      SpacingRule vRule = dividedSurface.VSpacingRule;
      vRule.SetLayoutMaximumSpacing(vDistance, SpacingRuleJustification.Center, 0, 0);

      return dividedSurface;
    }

    /// <summary>
    /// Creates the divided surface and leaves its default spacing rules.
    /// </summary>
    public static DividedSurface creatDividedSurfaceFromFace(Document revitDoc, Face tFace)
    {
      if (tFace == null)
        throw new ArgumentNullException();

      if (tFace.Reference == null)
        throw new ArgumentException("Cannot get face reference");

      DividedSurface dividedSurface = Autodesk.Revit.DB.DividedSurface.Create(revitDoc, tFace.Reference);

      return dividedSurface;
    }


    /// <summary>
    /// Returns the first object collected from the analytical surface's geometry as a Face, or null
    /// if it is not one. A disabled model is enabled and the document regenerated for the query,
    /// then disabled again, so this changes the document and needs an open transaction.
    /// </summary>
    public static Face getAnalyticalModelFace(AnalyticalModelSurface aModel)
    {
      if (aModel == null)
        throw new ArgumentNullException();

      bool changeSeen = false;
      if (!aModel.IsEnabled())
      {
        aModel.Enable(true);
        aModel.Document.Regenerate();
        changeSeen = true;
      }

      Options geomOption = new Options();
      // ComputeReferences gives the returned face a Reference, which the divided-surface helpers
      // require.
      geomOption.ComputeReferences = true;
      geomOption.IncludeNonVisibleObjects = true; //for possibly invisible Phys Obj

      geomOption.DetailLevel = ViewDetailLevel.Undefined;
      GeometryElement geomObj = aModel.get_Geometry(geomOption);

      FaceCollector fc = new FaceCollector();
      IList<GeometryObject> objs = fc.collectGeometryObjects(geomObj);
      Face pTarget = objs.FirstOrDefault() as Face;

      if (changeSeen)
      {
        aModel.Enable(false);
      }

      return pTarget;
    }

    /// <summary>
    /// Classifies curve loops and returns two lists one with outer and one with inner curves
    /// </summary>
    public static void classifyCurveLoops(IList<CurveLoop> curveLoops, Face loopsFace, out System.Collections.Generic.List<CurveLoop> outer, out System.Collections.Generic.List<CurveLoop> inner)
    {
      outer = new System.Collections.Generic.List<CurveLoop>();
      inner = new System.Collections.Generic.List<CurveLoop>();

      if (curveLoops == null)
        throw new ArgumentNullException();

      // With no loops both lists stay empty; a single loop is outer without any projection.
      if (curveLoops.Count == 0)
        return;

      if (curveLoops.Count == 1)
      {
        outer.Add(curveLoops.First());
        return;
      }

      System.Collections.Generic.List<CurveLoop> innerLoops = new System.Collections.Generic.List<CurveLoop>(curveLoops.Count);
      // The loop with the biggest area in the face's UV space is outer, and innerLoops receives
      // all the others.
      Tuple<CurveLoop, System.Collections.Generic.List<XYZ>> repBiggestArea = findBiggestCurveLoop(curveLoops, loopsFace, ref innerLoops);
      if (repBiggestArea == null)
      {
        outer.AddRange(curveLoops);
        return;
      }
      outer.Add(repBiggestArea.Item1);

      System.Collections.Generic.List<System.Collections.Generic.List<XYZ>> addedOuterBoundaries = new System.Collections.Generic.List<System.Collections.Generic.List<XYZ>>() { repBiggestArea.Item2 };

      foreach (CurveLoop curloop in innerLoops)
      {
        // Each remaining loop is tested only by the start point of its first curve, projected to
        // UV. A loop whose point cannot be projected is kept as outer.
        XYZ loopPt = curloop.First().GetEndPoint(0);
        var uVPointTest = loopsFace.Project(loopPt);
        if (uVPointTest == null || uVPointTest.UVPoint == null)
        {
          outer.Add(curloop);
          continue;
        }
        loopPt = new XYZ(uVPointTest.UVPoint.U, uVPointTest.UVPoint.V, 0);

        // A loop whose test point lies inside any outer boundary found so far is inner. Otherwise
        // it becomes outer and its UV polygon joins the boundaries, so a later loop inside it is
        // classified as inner; the result therefore depends on the order of curveLoops.
        if (addedOuterBoundaries.Any(@set => CurveGeometryHelper.isPointInPlanarRegion(loopPt, @set, XYZ.BasisZ, 1e-8)))
        {
          inner.Add(curloop);
        }
        else
        {
          outer.Add(curloop);
          System.Collections.Generic.IList<Curve> ContigouusCurves = new System.Collections.Generic.List<Curve>(curloop.Count());
          foreach (var C in curloop)
          {
            ContigouusCurves.Add(C);
          }

          ContigouusCurves = CurveGeometryHelper.makeContiguous(ContigouusCurves, 1e-9);

          System.Collections.Generic.List<XYZ> vertices = new System.Collections.Generic.List<XYZ>();

          foreach (Curve C in ContigouusCurves)
          {
            vertices.AddRange(C.Tessellate());
          }

          System.Collections.Generic.List<UV> points2D = new System.Collections.Generic.List<UV>();

          // If this loop cannot be fully projected it stays outer, but its boundary is not added
          // for later tests.
          if (project2face(loopsFace, vertices, out points2D))
          {

            System.Collections.Generic.List<XYZ> Pts = new System.Collections.Generic.List<XYZ>();

            foreach (var item in points2D)
            {
              Pts.Add(new XYZ(item.U, item.V, 0));
            }
            addedOuterBoundaries.Add(Pts);
          }
        }
      }
    }

    /// <summary>
    /// Returns the loop with the largest absolute UV-space area together with its projected polygon
    /// (z = 0), and through other every loop that is not that same instance. On a tie the first
    /// loop stays.
    /// </summary>
    private static Tuple<CurveLoop, System.Collections.Generic.List<XYZ>> findBiggestCurveLoop(IList<CurveLoop> curveLoops, Face loopsFace, ref System.Collections.Generic.List<CurveLoop> other)
    {
      double maxArea = double.NegativeInfinity;

      CurveLoop outerLoop = null;
      System.Collections.Generic.List<XYZ> projectedVertices = null;
      foreach (CurveLoop curveLoop in curveLoops)
      {
        IList<Curve> ContigouusCurves = new System.Collections.Generic.List<Curve>(curveLoop.Count());

        foreach (var C in curveLoop)
        {
          ContigouusCurves.Add(C);
        }

        ContigouusCurves = CurveGeometryHelper.makeContiguous(ContigouusCurves, 1e-9);

        System.Collections.Generic.List<XYZ> vertices = new System.Collections.Generic.List<XYZ>();

        foreach (Curve C in ContigouusCurves)
        {
          vertices.AddRange(C.Tessellate());
        }

        System.Collections.Generic.List<UV> points2D = new System.Collections.Generic.List<UV>();

        if (!project2face(loopsFace, vertices, out points2D))
        {
          // A single loop that cannot be fully projected onto the face makes the whole search
          // return null, and classifyCurveLoops then keeps every loop as outer.
          return null;
        }

        System.Collections.Generic.List<XYZ> pts3D = new System.Collections.Generic.List<XYZ>();
        foreach (UV uv in points2D)
        {
          pts3D.Add(new XYZ(uv.U, uv.V, 0));
        }

        var area = Math.Abs(calculateSignedAreaOf3DPlanarPolygon(pts3D, XYZ.BasisZ));

        if (area > maxArea)
        {
          maxArea = area;
          outerLoop = curveLoop;
          projectedVertices = pts3D;
        }
      }

      other = curveLoops.Where(lp => lp != outerLoop).ToList();
      return Tuple.Create(outerLoop, projectedVertices);
    }

    /// <summary>
    /// Calculates the surface area of a closed-loop edge array
    /// </summary>
    public static double calculateSignedAreaOf2DEdgeLoop(EdgeArray loop, Face face)
    {
      // A null loop or face gives 0.
      double sumup = 0, sumdown = 0;
      if (loop == null || face == null)
        return sumup;
      foreach (Edge edge in loop)
      {
        IList<UV> uv_c = edge.TessellateOnFace(face);

        // Two trapezoid forms of the shoelace sum over each edge's UV tessellation: sumup = ½Σ(u_i
        // − u_{i+1})(v_i + v_{i+1}) and sumdown = ½Σ(v_{i+1} − v_i)(u_i + u_{i+1}). For a closed
        // loop both equal the signed area, positive counter-clockwise; the unit square
        // (0,0)→(1,0)→(1,1)→(0,1) gives 1 for each.
        for (int i = 0; i < uv_c.Count - 1; i++)
        {
          sumup += 0.5 * (uv_c[i].U - uv_c[i + 1].U) * (uv_c[i].V + uv_c[i + 1].V);
          sumdown += 0.5 * (uv_c[i + 1].V - uv_c[i].V) * (uv_c[i].U + uv_c[i + 1].U);
        }
      }

      // The 1% agreement check runs only for areas above GEO_EPS, which avoids dividing by a
      // near-zero sumup.
      if (Math.Abs(sumup) > GEO_EPS)
        Debug.rvt_assert(Math.Abs((sumup - sumdown) / sumup) < 0.01, "Edge loop in face not closed or irregular");
      return sumup;
    }

    /// <summary>
    /// Classifies the different edge loops of a face to outer (true) ones
    /// and inner (false) ones. The outer loop has the biggest (absolute'ish) area
    /// and the inner loops have opposite direction to the outer loop
    /// </summary>
    public static IList<bool> classifyEdgeLoops(Face face)
    {
      // A null face gives an empty list; otherwise there is one flag per edge loop, in EdgeLoops
      // order.
      System.Collections.Generic.List<bool> ret = new System.Collections.Generic.List<bool>();
      if (face == null)
        return ret;
      System.Collections.Generic.List<double> areas = new System.Collections.Generic.List<double>();

      foreach (EdgeArray edarr in face.EdgeLoops)
      {
        areas.Add(calculateSignedAreaOf2DEdgeLoop(edarr, face));
      }
      double maxarea = 0;
      bool orientationSign = true;
      // The loop with the largest absolute area sets the reference orientation, and areas within
      // 1e-8 of zero match either sign. Example: areas [12, −2, −1] give [true, false, false].
      // All-zero areas leave orientationSign true and every loop true.
      foreach (double ar in areas)
      {
        if (Math.Abs(ar) > maxarea)
        {
          maxarea = Math.Abs(ar);
          orientationSign = ar > -1e-8;
        }
      }
      foreach (double ar in areas)
      {
        ret.Add(orientationSign ? ar >= -1e-8 : ar < 1e-8);
      }

      return ret;
    }

    /// <summary>
    /// Deletes the floor inside a sub-transaction only to learn which elements go with it, then
    /// rolls back so nothing is removed. Returns the ids that resolve to a ModelCurve through
    /// DocumentHelper.getElement. Needs an open transaction on the floor's document.
    /// </summary>
    public static System.Collections.Generic.List<ModelCurve> getFloorBoundaryModelCurves(Floor floor)
    {
      if (floor == null)
        throw new ArgumentNullException();

      Document doc = floor.Document;
      ICollection<ElementId> modelLinesColeciton = null;

      using (SubTransaction subTrans = new SubTransaction(doc))
      {
        subTrans.Start();

        // Document.Delete returns the ids of the floor and of every element deleted with it; after
        // RollBack those elements exist again, so they can be looked up below.
        modelLinesColeciton = doc.Delete(floor.Id);

        subTrans.RollBack();
      }

      System.Collections.Generic.List<ModelCurve> ModelCurves = new System.Collections.Generic.List<ModelCurve>();

      foreach (var M in modelLinesColeciton)
      {
        ModelCurve Mc = DocumentHelper.getElement<ModelCurve>(doc, M);
        if (Mc != null)
          ModelCurves.Add(Mc);
      }

      return ModelCurves;
    }

    /// <summary>
    /// create divided path from single curve
    /// </summary>
    /// <param name="curves">curves of interest</param>
    /// <param name="distance">max distance between divided parts</param>
    public static DividedPath creatDividedPathFromCurves(Document revitDoc, IEnumerable<Curve> curves, double distance)
    {
      // Every curve needs a Reference that is valid for a divided path, and one invalid curve
      // rejects the whole set. The sequence is enumerated several times, so a lazy sequence is
      // evaluated more than once.
      if (curves == null)
        throw new ArgumentNullException();

      if (!curves.Any())
        throw new ArgumentException("curve array is empty");

      if (curves.Any(cv => cv.Reference == null || !DividedPath.IsCurveReferenceValid(revitDoc, cv.Reference)))
        throw new ArgumentException("Cannot get curve reference");

      // Creating the path changes revitDoc, so a transaction must be open.
      DividedPath dividedPath = Autodesk.Revit.DB.DividedPath.Create(revitDoc, curves.Select(cv => cv.Reference).ToList());

      // Use spacing rules
      dividedPath.SpacingRuleLayout = SpacingRuleLayout.MaximumSpacing;

      // Set maximum length to create a path with a number of dividers/divisions giving
      // divided parts length less than or equal to the specified value.
      dividedPath.MaximumDistance = distance;

      return dividedPath;
    }
    #endregion Dividable
  }
}
