/*
 * Builds Revit and library curves by interpolating sample points and tangents, and picks those
 * samples from an existing curve. The sampling methods return tuples of normalized parameter (0 at
 * the start, 1 at the end), point and first-derivative vector, always beginning with parameter 0
 * and ending with 1. Those lists feed createByInterpolation or NurbsByInterpolation, which build a
 * NURBS from flat coordinate arrays. toCurve then rebuilds that NURBS as a Revit curve, adapting
 * its knot vector. createHorizontalProjection flattens a curve onto a plane and re-interpolates
 * it, and defineApproximationPoints uses that projection to space its samples.
 */
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Math = BrareRio.Utils.Math;
using Point3d = BrareRio.Geometry.Point3d;
using Vector3d = BrareRio.Geometry.Vector3d;
using BrareRio.Geometry;
using BrareRio.Revit;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace BrareRio.Revit.Geometry
{
  public static class CurveFactory
  {
    /// <summary>
    /// Returns the projection of the axis into the plane normal to the given vertical
    /// </summary>
    /// <param name="points">optional points, Item1 - position, Item2 - tangent</param>
    internal static IGeoCurve createHorizontalProjection(IGeoCurve axis, XYZ vertical, List<Tuple<XYZ, XYZ>> points = null)
    {
      // Returns null for a missing axis, and also when the start tangent is parallel to the
      // vertical, because the projected curve would then start degenerate.
      if (axis == null)
        return null;
      XYZ axisAwayFromView = axis.computeDerivatives(0).BasisX.Normalize();
      // this is a very theoretical case
      if (GeometryHelper.isParallel(axisAwayFromView, vertical))
        return null;

      // Positions are projected onto the plane through the axis start, so the result keeps the
      // start's height along the vertical.
      Plane planeAt_0 = Plane.CreateByNormalAndOrigin(vertical, axis.evaluate(0));
      // Tangents are direction vectors, so they go onto a parallel plane through the origin; this
      // removes only their vertical part.
      Plane planeAt_Z = Plane.CreateByNormalAndOrigin(vertical, XYZ.Zero);

      RvtCurve HCS = null;
      if (points == null)
      {
        // Without explicit points the whole tessellation is projected and interpolated with no
        // tangents; the tolerance pass runs before interpolation.
        List<XYZ> WCSpoints = axis.tessellate().Select(pt => GeometryHelper.orthoProjectIntoPlane(planeAt_0, pt)).ToList();
        List<XYZ> WCS = GeomFunc.preprocessAccordingRevitCurveTolerance(WCSpoints, 0.0001);
        Curve HCSCurve = createByInterpolation(WCS); // horization Projection _WCS
        HCS = RvtCurve.create(HCSCurve);
      }
      else
      {
        // WCS based on request, with tangents from the given points
        List<XYZ> WCS = points.Select(pt => GeometryHelper.orthoProjectIntoPlane(planeAt_0, pt.Item1)).ToList();
        // Each tangent is normalized after projection so all interpolation directions have unit
        // length.
        List<XYZ> tangents = points.Select(it => GeometryHelper.orthoProjectIntoPlane(planeAt_Z, it.Item2).Normalize()).ToList();

        Curve HCSCurve = createByInterpolation(WCS, tangents);
        HCS = RvtCurve.create(HCSCurve);
      }
      return HCS;
    }

    /// <summary>
    /// Returns the projection of the curve into the plane normal to the Z axis of the given system
    /// </summary>
    private static IGeoCurve defineCurveReferenceAxis(IGeoCurve curve, Transform rSys)
    {
      // Works on a copy of the given transform, or the identity when it is null, and only its Z
      // basis is used as the projection normal.
      Transform rSystem = new Transform(rSys ?? Transform.Identity);
      return createHorizontalProjection(curve, rSystem.BasisZ);
    }
    /// <summary>
    /// Returns |a×b|/(|a||b|), the sine of the angle between a and b. It is positive when the cross
    /// product points the same way as refVec and negative otherwise, and 0 when either vector is
    /// shorter than 1e-12.
    /// </summary>
    private static double sinusBetween(XYZ a, XYZ b, XYZ refVec)
    {
      double ld = a.GetLength();
      if (ld < 1e-12)
        return 0;
      double lb = b.GetLength();
      if (lb < 1e-12)
        return 0;

      XYZ r = a.CrossProduct(b);
      double s = GeomFunc.hasSameSense(refVec, r, 1e-11) ? 1 : -1;
      return s * r.GetLength() / (ld * lb);
    }
    public static List<Tuple<double, XYZ, XYZ>> defineCriticalPoints(IGeoCurve curve, double tol = 0.0001, double maxDist = 0.1, int minSeg = 100)
    {
      // Sample count is the larger of minSeg and length/maxDist rounded up. For example, length 25
      // with maxDist 0.1 gives 250 samples, while length 5 gives 50, so minSeg raises it to 100.
      int noSamples = System.Math.Max(minSeg, (int)System.Math.Ceiling(curve.length() / maxDist));
      List<double> param = new List<double>();
      // Parameters run from 0 to (n-1)/n, so 1 itself is not sampled here and the end point is
      // appended separately afterwards.
      for (int i = 0; i < noSamples; i++)
        param.Add((double)i / noSamples);

      var pts = new List<Tuple<double, XYZ, XYZ>>();
      var trans = curve.computeDerivatives(0);

      pts.Add(Tuple.Create(0.0, trans.Origin, trans.BasisX));
      for (var i = 1; i < param.Count; i++)
      {
        var tk = param[i];
        var tk1 = param[i - 1];
        Transform transForward = curve.computeDerivatives(tk);
        // Components are rounded before their signs are compared so that tiny numerical noise near
        // zero does not register as a sign flip.
        XYZ derForward = transForward.BasisX.round();

        Transform transBack = curve.computeDerivatives(tk1);
        XYZ derBack = transBack.BasisX.round();

        // postprocessing for small range
        XYZ normalForward = transForward.BasisZ.roundAndNormalize();
        // When the BasisZ vector is zero after rounding, for example on a straight piece, a normal
        // is taken from an orthonormal system built on the tangent so the sign test still has a
        // vector to compare.
        if (normalForward.IsZeroLength())
        {
          Transform t = GeomFunc.createOrthoNormalSystem(transForward.BasisX);
          normalForward = t.BasisZ;
        }

        XYZ normalBack = transBack.BasisZ.roundAndNormalize();
        if (normalBack.IsZeroLength())
        {
          Transform t = GeomFunc.createOrthoNormalSystem(transBack.BasisX);
          normalBack = t.BasisZ;
        }

        // A sample becomes critical when any component of the tangent or of the BasisZ vector
        // changes sign from the previous sample; the forward sample's data is stored.
        if (!Math.isEqual(System.Math.Sign(derForward.X), System.Math.Sign(derBack.X)) ||
          !Math.isEqual(System.Math.Sign(derForward.Y), System.Math.Sign(derBack.Y)) ||
          !Math.isEqual(System.Math.Sign(derForward.Z), System.Math.Sign(derBack.Z)) ||
          !Math.isEqual(System.Math.Sign(normalForward.X), System.Math.Sign(normalBack.X)) ||
          !Math.isEqual(System.Math.Sign(normalForward.Y), System.Math.Sign(normalBack.Y)) ||
          !Math.isEqual(System.Math.Sign(normalForward.Z), System.Math.Sign(normalBack.Z)))
        {
          pts.Add(Tuple.Create(tk, transForward.Origin, transForward.BasisX));
        }
      }

      var lastTrans = curve.computeDerivatives(1);
      pts.Add(Tuple.Create(1.0, lastTrans.Origin, lastTrans.BasisX));

      return pts;
    }
    public static List<Tuple<double, XYZ, XYZ>> defineInterpolationPoints(IGeoCurve curve, double tol = 0.1, bool considerDirections = true, int maxiter = 5)
    {
      // Refinement starts from the sign-change points and inserts midpoints where an interpolation
      // through the current points strays from the real curve.
      List<Tuple<double, XYZ, XYZ>> crit = defineCriticalPoints(curve, tol);
      if (crit == null)
        return null;

      Func<int, double, Curve, bool> checkAddPt = (idx, fk, rCurve) =>
      {
        // Maps the fraction fk into the parameter interval between entries idx-1 and idx. For
        // example, parameters 0.3 and 1 with fk 0.5 give 0.65.
        var tk = fk * (crit[idx].Item1 - crit[idx - 1].Item1) + crit[idx - 1].Item1;
        Transform trans = curve.computeDerivatives(tk);

        // Returns true when the original curve's point lies on the interpolated curve within tol.
        // Otherwise the point is appended at the end of crit, which keeps the indices of existing
        // entries valid during the pass.
        if (rCurve.Distance(trans.Origin).isAlmostEqualTo(0, tol))
          return true;
        else
          crit.Add(Tuple.Create(tk, trans.Origin, trans.BasisX));
        return false; // point added
      };

      // Parameters closer than 1e-6 count as duplicates when the list is regrouped.
      Doublecomparer comp = new Doublecomparer(1e-06);

      var c = 0;
      bool filterPt = false;
      // Stops after a pass adds no point or after maxiter passes, whichever comes first.
      while (!filterPt && c < maxiter)
      {
        filterPt = true;

        // The interpolated curve is rebuilt each pass from the current points, with their tangents
        // only when considerDirections is set.
        var rCurve = considerDirections ? createByInterpolation(crit.Select(pt => pt.Item2).ToList(), crit.Select(pt => pt.Item3).ToList()) : createByInterpolation(crit.Select(pt => pt.Item2).ToList());
        // add the midpoints that are not on the interpolated curve
        int total = crit.Count;
        for (var i = 1; i < total; i++)
        {
          // The non-short-circuit &= on bool still calls checkAddPt for every segment after the
          // first miss, so all bad midpoints are added in the same pass.
          filterPt &= checkAddPt(i, 0.5, rCurve);
        }
        // Appended points are sorted back into parameter order and near-duplicate parameters
        // collapse to their first entry.
        crit = crit.OrderBy(it => it.Item1).GroupBy(it => it.Item1, comp).Select(it => it.First()).ToList();
        c++;
      }

      return crit;
    }
    public static List<Tuple<double, XYZ, XYZ>> defineApproximationPoints(IGeoCurve curve, int nPts = 10, Transform cSys = null, double tol = 1e-08)
    {
      cSys = cSys ?? Transform.Identity;
      // Parameters are spaced on the flattened curve, so sample spacing follows horizontal length
      // rather than length along the 3D curve.
      IGeoCurve ax = defineCurveReferenceAxis(curve, cSys);
      if (ax is null)
        return null;

      // The spacing is length/(nPts+1). For example, a projected length of 11 with nPts 10 gives a
      // step of 1.
      var parameters = GeomFunc.computeApproximationParametes(ax, ax.length() / (nPts + 1), tol);
      var ps = parameters.Select(p =>
      {
        XYZ pt = ax.evaluate(p);
        XYZ dir = cSys.BasisY;

        // Each projected sample is carried back to the original curve by an unbound line along the
        // system's Y axis through the sample.
        Line tempLine = Line.CreateUnbound(pt, dir);
        // intersect the curve with a line along the Y axis of the system
        var intP = curve.intersect(tempLine);
        // A sample with no intersection gets -1, which the following filter removes.
        if (!intP.Any())
          return -1.0;
        // With several hits, the one closest to the projected point is used, and its curve
        // parameter is kept.
        return intP.MinBy(it => it.Item2.DistanceTo(pt)).Item1;
      }).Where(p => Math.isGreaterOrEqual(p, 0)).ToList();

      // Returns null rather than a list with only the end points when no sample reaches the curve.
      if (!ps.Any())
        return null;

      var pts = new List<Tuple<double, XYZ, XYZ>>();
      Transform trans = curve.computeDerivatives(0);
      // The start and end entries are added in addition to the interior samples, so the list has
      // two more entries than ps.
      pts.Add(Tuple.Create(0.0, trans.Origin, trans.BasisX));
      for (int i = 0; i < ps.Count; i++)
      {
        var tk = ps[i];
        Transform transk = curve.computeDerivatives(tk);

        pts.Add(Tuple.Create(tk, transk.Origin, transk.BasisX));
      }

      var lastTrans = curve.computeDerivatives(1);
      pts.Add(Tuple.Create(1.0, lastTrans.Origin, lastTrans.BasisX));

      return pts;
    }
    public static List<Tuple<double, XYZ, XYZ>> defineSequencialPoints(IGeoCurve curve, int nPts = 10, double tol = 1e-08)
    {
      // Same spacing rule as defineApproximationPoints, but measured on the curve itself with no
      // projection or intersection.
      var ps = GeomFunc.computeApproximationParametes(curve, curve.length() / (nPts + 1), tol);
      if (!ps.Any())
        return null;

      var pts = new List<Tuple<double, XYZ, XYZ>>();
      Transform trans = curve.computeDerivatives(0);
      pts.Add(Tuple.Create(0.0, trans.Origin, trans.BasisX));
      for (int i = 0; i < ps.Count; i++)
      {
        var tk = ps[i];
        Transform transk = curve.computeDerivatives(tk);

        pts.Add(Tuple.Create(tk, transk.Origin, transk.BasisX));
      }

      var lastTrans = curve.computeDerivatives(1);
      pts.Add(Tuple.Create(1.0, lastTrans.Origin, lastTrans.BasisX));

      return pts;
    }
    public static Curve createByInterpolation(List<XYZ> interPoints, List<XYZ> directions = null, List<double> stations = null)
    {
      // Two points give a bound Line when no directions are given or when every result of the
      // Incremental parallel test is true. Any other case goes through NURBS interpolation.
      if (interPoints.Count == 2)
      {
        // if straing line, create rvt line
        if ((directions == null) ||
          // if it exists, it must be parallel
          directions.Incremental((a, b) => GeometryHelper.isParallel(a.Normalize(), b.Normalize())).All(it => it))
          return Line.CreateBound(interPoints.First(), interPoints.Last());
      }
      BrareRio.Geometry.NurbsCurve3d elbenorNCurve = NurbsByInterpolation(interPoints, directions, stations);

      if (elbenorNCurve is null)
        return null;
      // A null NURBS from interpolation is returned as null before conversion.
      return toCurve(elbenorNCurve);
    }
    public static NurbsCurve3d NurbsByInterpolation(List<XYZ> interPoints, List<XYZ> directions = null, List<double> stations = null)
    {
      BrareRio.Geometry.NurbsCurve3d elbenorNCurve = null;
      // Coordinates are flattened to x,y,z triples; the 3 passed alongside is that stride, and the
      // counts are the numbers of points and directions.
      var ptss = interPoints.SelectMany(it => new double[3] { it.X, it.Y, it.Z }).ToArray();
      var drrs = directions?.SelectMany(it => new double[3] { it.X, it.Y, it.Z }).ToArray();
      var chordLengthShift = 0;
      if (stations is null)
      {
        elbenorNCurve = directions is null ? NurbsCurve3d.createByInterpolation(chordLengthShift, ptss, 3, interPoints.Count) 
          : NurbsCurve3d.createByInterpolation(chordLengthShift, ptss, 3, interPoints.Count, drrs, 3, directions.Count);
      }
      else
      {
        // Flag 0 leaves the parameters to chord length, while 128 makes the given stations the
        // interpolation parameters.
        chordLengthShift = 128; // use stations for inter poinst, no chord length interpolation
        elbenorNCurve = directions is null ? NurbsCurve3d.createByInterpolation(chordLengthShift, ptss, 3, interPoints.Count, stations.ToArray(), stations.Count) 
          : NurbsCurve3d.createByInterpolation(chordLengthShift, ptss, 3, interPoints.Count, drrs, 3, directions.Count, stations.ToArray(), stations.Count);
      }

      return elbenorNCurve;
    }


    /// <summary>
    /// Same as the XYZ overload but reads coordinates through the library point and vector
    /// accessors.
    /// </summary>
    public static NurbsCurve3d NurbsByInterpolation(List<Point3d> interPoints, List<Vector3d> directions = null, List<double> stations = null)
    {
      BrareRio.Geometry.NurbsCurve3d elbenorNCurve = null;
      var ptss = interPoints.SelectMany(it => new double[3] { it.x(), it.y(), it.z() }).ToArray();
      var drrs = directions?.SelectMany(it => new double[3] { it.x(), it.y(), it.z() }).ToArray();
      var chordLengthShift = 0;
      if (stations is null)
      {
        elbenorNCurve = directions is null ? NurbsCurve3d.createByInterpolation(chordLengthShift, ptss, 3, interPoints.Count)
          : NurbsCurve3d.createByInterpolation(chordLengthShift, ptss, 3, interPoints.Count, drrs, 3, directions.Count);
      }
      else
      {
        chordLengthShift = 128; // use stations for inter poinst, no chord length interpolation
        elbenorNCurve = directions is null ? NurbsCurve3d.createByInterpolation(chordLengthShift, ptss, 3, interPoints.Count, stations.ToArray(), stations.Count)
          : NurbsCurve3d.createByInterpolation(chordLengthShift, ptss, 3, interPoints.Count, drrs, 3, directions.Count, stations.ToArray(), stations.Count);
      }

      return elbenorNCurve;
    }


    /// <summary>
    /// Mirrors createByInterpolation but returns library curves, a Line3d or the NURBS, without
    /// converting to Revit; it may return null.
    /// </summary>
    public static Curve3d createElbenorCurveByInterpolation(List<XYZ> interPoints, List<XYZ> directions = null, List<double> stations = null)
    {
      if (interPoints.Count == 2)
      {
        // if straing line, create rvt line
        if ((directions == null) ||
          // if it exists, it must be parallel
          directions.Incremental((a, b) => GeometryHelper.isParallel(a.Normalize(), b.Normalize())).All(it => it))
          return Line3d.create(new Point3d(interPoints.First().X, interPoints.First().Y, interPoints.First().Z), new Point3d(interPoints.Last().X, interPoints.Last().Y, interPoints.Last().Z));
      }
      BrareRio.Geometry.NurbsCurve3d elbenorNCurve = NurbsByInterpolation(interPoints, directions, stations);

      return elbenorNCurve;
    }
    public static Curve createByControlPoints(IList<XYZ> controlPoints, IList<double> knots = null, IList<double> weight = null)
    {
      // Missing weights, or a weight count that differs from the control point count, are replaced
      // by all ones, making the curve non-rational.
      if (weight is null || weight.Count != controlPoints.Count)
      {
        weight = new double[controlPoints.Count];
        for (int it = 0; it < controlPoints.Count; it++)
          weight[it] = 1;
      }
      // For example, 8 knots and 4 control points give degree 3. Without knots the Revit overload
      // is left to choose the rest.
      try
      {
        // With explicit knots the degree follows from the knot and control point counts.
        if (knots is null)
          return NurbSpline.CreateCurve(controlPoints, weight);
        else
          return NurbSpline.CreateCurve(knots.Count - controlPoints.Count - 1, knots, controlPoints, weight);
      }
      catch (Exception ex)
      {
        // Failures from Revit are logged and turned into a null result instead of propagating.
        Application.Instance.logError($"Cannot create NURBS\n" + ex.Message);
      }
      return null;
    }
    public static Curve toCurve(BrareRio.Geometry.NurbsCurve3d cv)
    {
      int cpts = cv.controlPointCount();
      int degree = cv.degree();

      // first -- xyz, second -- weight
      int dim = 3;
      // dim and cpts are passed by reference into the library call, which returns control points
      // paired with weights.
      BrareRio.Geometry.Point3d_value_vector ptValues = cv.getControlPointsAndWeights(ref dim, ref cpts);
      List<XYZ> controlPoints = ptValues.Select(pt => new XYZ(pt.first.x(), pt.first.y(), pt.first.z())).ToList();
      List<double> weights = ptValues.Select(it => it.second).ToList();
      int noKnot = cv.knotCount();
      double[] knots = new double[noKnot];
      cv.getKnots(ref noKnot, knots);
      // Revit: the first and the last knot are repeated once more
      List<double> rvt_knots = new List<double>(degree + controlPoints.Count + 1);
      rvt_knots.Add(knots.First());
      knots.ForEach(it => rvt_knots.Add(it));
      rvt_knots.Add(knots.Last());
      // Sorting moves the added copies next to their originals.
      rvt_knots = rvt_knots.OrderBy(k => k).ToList();

      int order = degree + 1;
      // shift for coinciding inner knots
      double tol = 0.001;
      // Only knot vectors with interior knots, more than twice the order, take part in separation.
      if (rvt_knots.Count > order * 2)
      {
        // The loop scans from the first interior index up to before the end clamped block.
        int end = rvt_knots.Count - order;
        for (int i = order; i < end; i++)
        {
          var no = 0;
          // no counts how many following knots coincide with knot i, checking at most a triple.
          if ( rvt_knots[i].isAlmostEqualTo(rvt_knots[i + 1], GeomFunc.GeomFunc_EPS))
          {
            no++;
            if (i + 2 < end)
            {
              if (rvt_knots[i + 1].isAlmostEqualTo(rvt_knots[i + 2], GeomFunc.GeomFunc_EPS))
              {
                no++;
              }
            }
          }
          switch (no)
          {
            // A triple keeps its middle knot and moves the outer two apart by tol; for example
            // 0.5,0.5,0.5 becomes 0.499,0.5,0.501. The index then skips past the group.
            case 2:
              {
                rvt_knots[i] -= tol;
                rvt_knots[i + 2] += tol;
                i += 2;
                break;
              }
            // A double is split symmetrically; for example 0.5,0.5 becomes 0.499,0.501.
            case 1:
              {
                rvt_knots[i] -= tol;
                rvt_knots[i + 1] += tol;
                i++;
                break;
              }
            default:
              break;
          }
        }
      }

      Curve rvt_curve = createByControlPoints(controlPoints, rvt_knots, weights);

      return rvt_curve;
    }
    public static Curve toCurve(Curve3d curve)
    {
      // Any library curve is first converted to NURBS; a failed conversion yields null.
      var elbenorNCurve = NurbsCurve3d.convertFrom(curve);
      if (elbenorNCurve == null)
        return null;
      return toCurve(elbenorNCurve);
    }
    /// <summary>
    /// Wraps the converted Revit curve in RvtCurve, passing null through when conversion fails.
    /// </summary>
    public static IGeoCurve toGeoCurve(Curve3d curve)
    {
      var curve2Revit = toCurve(curve);
      if (curve2Revit == null)
        return null;
      return RvtCurve.create(curve2Revit);
    }
  }
}
