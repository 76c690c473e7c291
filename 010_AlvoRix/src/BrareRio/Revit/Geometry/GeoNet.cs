/*
 * Runs planar boolean operations, area and containment tests on Revit curve loops by flattening
 * them into 2D polygons and handing those to WPF geometry. projectToUv chains the curves, samples
 * their points, projects them onto the loop's plane and closes the polygon. toPathGeometry then
 * turns the UV points into a closed, straight-edged WPF figure. Boolean results come back through
 * toUvSet, are thinned by purgeUvSet, lifted to model space with the inverse of the projection
 * transform and rebuilt into curves. Each public method redoes the projection, and no state is
 * kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using System.Windows.Media;
using Point = System.Windows.Point;
using Transform = Autodesk.Revit.DB.Transform;

namespace BrareRio.Revit.Geometry {
	public static class GeoNet
	{
		/// <summary>
		/// The curves go through projectToUv, so a set that cannot be chained throws before any
		/// area is computed.
		/// </summary>
		public static double getArea(IList<Curve> set)
		{
			Transform fromXY;
			var U = projectToUv(set, out fromXY);
			return getArea(U);
		}

		public static double getArea(IList<UV> set)
		{
			var A = toPathGeometry(set);
			return A.GetArea();
		}

		private static bool AcontainsB(IList<Curve> A, IList<Curve> B)
		{
			Transform fromXY;
			var a = projectToUv(A, out fromXY);
			var b = projectToUv(B, out fromXY);
			return AcontainsB(a, b);
		}

		private static bool AcontainsB(IList<UV> A, IList<UV> B)
		{
			var a = toPathGeometry(A);
			var b = toPathGeometry(B);
			return a.FillContains(b);
		}

		private static bool AcontainsB(IList<Curve> A, XYZ pt)
		{
			Transform fromXY;
			var a = projectToUv(A, out fromXY);

			var pA = toPathGeometry(a);
			// The transform that flattened the loop also maps the query point into plane
			// coordinates. Its third coordinate is then dropped, so only the point's position in
			// the plane is tested.
			var ptUV = fromXY.OfPoint(pt);
			Point p = new Point(ptUV.X, ptUV.Y);
			return pA.FillContains(p);
		}
		private static bool AcontainsB(IList<UV> A, UV B)
		{
			var pA = toPathGeometry(A);
			Point p = new Point(B.U, B.V);
			return pA.FillContains(p);
		}
		/// <summary>
		/// The four public booleans differ only in the WPF combine mode. Exclude keeps the part of
		/// A that lies outside B.
		/// </summary>
		public static IList<Curve> AnotB(IList<Curve> A, IList<Curve> B)
		{
			return combineCurveSets(A, B, GeometryCombineMode.Exclude);
		}
		public static IList<Curve> AunionB(IList<Curve> A, IList<Curve> B)
		{
			return combineCurveSets(A, B, GeometryCombineMode.Union);
		}
		public static IList<Curve> AxorB(IList<Curve> A, IList<Curve> B)
		{
			return combineCurveSets(A, B, GeometryCombineMode.Xor);
		}
		public static IList<Curve> AintersectionB(IList<Curve> A, IList<Curve> B)
		{
			return combineCurveSets(A, B, GeometryCombineMode.Intersect);
		}

		/// <summary>
		/// This method is sensitive to the CurveLoop directions.
		/// In order to avoid such sensitivity, this method implements a workaround that negates the direction of CurveLoop B.
		/// </summary>
		public static IList<Curve> AintersectionB_NoCurveLoopTestOnB(IList<Curve> A, IList<Curve> B, double tol=1e-8) {

			Transform fromXY;
			// Passing testContinuity as false lets a set that cannot be chained fall back to its
			// curves as given, instead of throwing.
			var a = projectToUv(A, out fromXY, tol, false);
			var b = projectToUv(B, out fromXY, tol, false);
			IList<UV> ret = combineSets(a, b, GeometryCombineMode.Intersect);
			// An empty result is retried once with every curve of B reversed. If that is also
			// empty, the input A is returned as it is rather than an empty list.
			if (ret.Count == 0) {
				BrareRio.Application.Instance.logError("No intersection found between curves sets at AintersectionB");
				B = B.Select(cv => CurveGeometryHelper.reverseCurve(cv)).ToList();
				b = projectToUv(B, out fromXY, tol, false);
				ret = combineSets(a, b, GeometryCombineMode.Intersect);
				if (ret.Count == 0) {
					return A;
				}
			}

			ret = purgeUvSet(ret);
			
			var toXY = fromXY.Inverse;

			// Combined points lie in the plane, so they are given Z = 0 before the inverse
			// transform lifts them back to model coordinates.
			List<XYZ> xyzSet = ret.Select(uv => toXY.OfPoint(new XYZ(uv.U, uv.V, 0))).ToList();
			List<XYZ> preProcPts = GeomFunc.preprocessAccordingRevitCurveTolerance(xyzSet, .0001);
			return GeomFunc.xyzSet2curveSet(preProcPts, true);
		}

		private static IList<Curve> combineCurveSets(IList<Curve> set01, IList<Curve> set02, GeometryCombineMode mode) {
			Transform fromXY;
			// Both sets write fromXY, so the result is lifted back with the transform from set02's
			// projection, the last one written.
			IList<UV> a = projectToUv(set01, out fromXY);
			IList<UV> b = projectToUv(set02, out fromXY);
			var ret = combineSets(a, b, mode);

			ret = purgeUvSet(ret);
			
			var toXY = fromXY.Inverse;

			List<XYZ> xyzSet = ret.Select(uv => toXY.OfPoint(new XYZ(uv.U, uv.V, 0))).ToList();
			List<XYZ> preProcPts = GeomFunc.preprocessAccordingRevitCurveTolerance(xyzSet, .0001);
			return GeomFunc.xyzSet2curveSet(preProcPts, true);
		}

		/// <summary>
		/// Drops each point that nearly equals its successor, within 0.0001. For example, [p, p, q,
		/// r] keeps p at i=1 and q at i=2, and r is then appended, giving [p, q, r]. A closed [a,
		/// b, c, a] comes out unchanged.
		/// </summary>
		private static IList<UV> purgeUvSet(IList<UV> set) {
			IList<UV> ret = new List<UV>();
			for (int i = 0; i < set.Count - 1; i++) {
				if (!set[i].IsAlmostEqualTo(set[i + 1], .0001)) {
					ret.Add(set[i]);
				}
			}

			// The Count check also keeps Last() from running on an empty ret. As a result, inputs
			// of zero or one point return an empty list.
			if (ret.Count > 0 && !set.Last().IsAlmostEqualTo(ret.Last(), .0001)) {
				ret.Add(set.Last());
			}
			return ret;
		}

		private static IList<UV> projectToUv(IList<Curve> curves, out Transform toXY, double tol=1e-8, bool testContinuity=true)
		{
			IList<Curve> cvRet;

			// A single unbound curve skips makeContiguous and is used as given.
			if (curves.Count == 1 && !curves[0].IsBound) {
				cvRet = curves; // Cannot check a helix or full circle using the current api
			}
			else {
				cvRet = CurveGeometryHelper.makeContiguous(curves,tol);
				if (!testContinuity && cvRet == null) {
					cvRet = curves;
				}
			}

			if (cvRet == null) {
				throw new Exception(".Net Geometry Helper: The curve set must be Contiguous.");
			}

			// The plane normal is taken from the curves in their original order, not the chained
			// order.
			XYZ cvPlaneDir = GeometryHelper.calculateSurfaceNormal(CurveByParts.create(curves).Points.ToList());
			List<XYZ> preProcPts = CurveByParts.create(cvRet).Points.ToList();
			XYZ uvPlaneDir = GeometryHelper.calculateSurfaceNormal(preProcPts);
			
			// The mix between projecting a profile into a plane with a certain direction that the profile follows,
			// creates an operation that can lead to irrelevant errors in the intersect/difference operation with other
			// profile sets, because it may lose or change the order of the points.
			// This is currently handled implicitly with the direction of the plane produced by the resulting points
			// with the original direction of the original profile.

			if (!GeometryHelper.isCodirectional(uvPlaneDir, cvPlaneDir)) {
				cvRet = cvRet.Select(cv => CurveGeometryHelper.reverseCurve(cv)).Reverse().ToList();
			}

			List<UV> projectedPts = GeomFunc.project2Plane(preProcPts, cvPlaneDir, out toXY);

			// The polygon is closed explicitly when needed. For example, a triangle of three
			// points becomes four, with the first point repeated at the end. Inputs of two points
			// or fewer are left open.
			if (projectedPts.Count > 2 && !projectedPts.First().IsAlmostEqualTo(projectedPts.Last())) {
				projectedPts.Add(projectedPts.First());
			}
			return projectedPts;
		}

		public static IList<UV> combineSets(IList<UV> set01, IList<UV> set02, GeometryCombineMode mode, System.Windows.Media.Transform xForm = null)
		{
			PathGeometry A = toPathGeometry(set01);
			PathGeometry B = toPathGeometry(set02);
			// The optional xForm is passed straight to Geometry.Combine.
			PathGeometry C = System.Windows.Media.Geometry.Combine(A, B, mode, xForm);
			IList<UV> ret = toUvSet(C);
			return ret;
		}

		public static GeometryGroup toGeoGroup(IList<UV> set)
		{
			// Fewer than two points asserts and returns null, so callers receive null rather than
			// an empty group.
			if (set.Count < 2) {
				Debug.rvt_assert(false);
				return null;
			}

			GeometryGroup g = new GeometryGroup();
			// Only consecutive points are joined and no closing segment is added. The drawing is
			// closed only if the last point repeats the first.
			for (int i = 0; i < set.Count - 1; i++) {
				LineGeometry l = new LineGeometry();
				l.StartPoint = new Point(set[i].U, set[i].V);
				l.EndPoint = new Point(set[i + 1].U, set[i + 1].V);
				g.Children.Add(l);
			}
			return g;
		}
		public static GeometryGroup toGeoGroup(List<List<UV>> points)
		{
			GeometryGroup g = new GeometryGroup();
			foreach (List<UV> uvList in points) {
				// Each inner list is drawn as its own polyline with no link to the next list, and
				// a list of fewer than two points adds nothing.
				for (int i = 0; i < uvList.Count - 1; i++) {
					LineGeometry l = new LineGeometry();
					l.StartPoint = new Point(uvList[i].U, uvList[i].V);
					l.EndPoint = new Point(uvList[i + 1].U, uvList[i + 1].V);
					g.Children.Add(l);
				}
			}
			return g;
		}
		public static PathGeometry toPathGeometry(IList<UV> set)
		{
			if (set.Count < 2) {
				Debug.rvt_assert(false);
				return null;
			}

			PathFigure pf = new PathFigure();
			// IsClosed supplies the closing edge. A point list that already repeats its first
			// point therefore just gains a zero-length segment.
			pf.IsClosed = true;
			pf.StartPoint = new Point(set[0].U, set[0].V);
			for (int i = 1; i < set.Count; i++) {
				LineSegment l = new LineSegment();
				l.Point = new Point(set[i].U, set[i].V);
				pf.Segments.Add(l);
			}
			PathGeometry g = new PathGeometry();
			g.Figures.Add(pf);
			return g;
		}

		public static IList<UV> toUvSet(PathGeometry g)
		{
			IList<UV> uvList = new List<UV>();
			// All figures are concatenated in order into one list with no separator. Segment types
			// other than LineSegment and PolyLineSegment contribute no points.
			foreach (PathFigure pf in g.Figures) {
				uvList.Add(new UV(pf.StartPoint.X, pf.StartPoint.Y));
				foreach (PathSegment s in pf.Segments) {
					if (s is LineSegment) {
						Point pt = (s as LineSegment).Point;
						uvList.Add(new UV(pt.X, pt.Y));
					}
					else if (s is PolyLineSegment) {
						PolyLineSegment pls = s as PolyLineSegment;
						foreach (Point pt in pls.Points) {
							uvList.Add(new UV(pt.X, pt.Y));
						}
					}
				}
			}
			return uvList;
		}


		public static GeometryGroup toGeoGroup(IList<Curve> set)
		{
			Transform toXY;
			// Because this goes through projectToUv, a set that cannot be chained throws.
			var U = GeoNet.projectToUv(set, out toXY);
			return GeoNet.toGeoGroup(U);
		}

		public static PathGeometry toPathGeometry(IList<Curve> set)
		{
			Transform toXY;
			var U = GeoNet.projectToUv(set, out toXY);
			return GeoNet.toPathGeometry(U);
		}

		public static GeometryGroup toGeoGroup(Curve curve)
		{
			if (curve is null) {
				Debug.rvt_assert(false);
				return null;
			}

			Transform toXY;
			// Projects the single curve directly, with no chaining or closing step, so the group
			// is an open polyline along the curve.
			List<UV> uvList = GeomFunc.projectCurves2Plane(new List<Curve>(1) { curve }, out toXY);

			GeometryGroup g = new GeometryGroup();
			for (int i = 0; i < uvList.Count - 1; i++) {
				LineGeometry l = new LineGeometry();
				l.StartPoint = new Point(uvList[i].U, uvList[i].V);
				l.EndPoint = new Point(uvList[i + 1].U, uvList[i + 1].V);
				g.Children.Add(l);
			}
			return g;
		}
	}
}
