using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Revit.ExtensionMethods;

namespace BrareRio.Revit.Geometry
{
	public static partial class GeomFunc
	{
		[Obsolete("in BrareRio.DBUtils.GeometryHelper verschoben")]
		public static List<Curve> getSurfaceGridCurves(Document revitDoc, Face aFace, double uDist, double vDist, double angle = 0.0)
		{
			List<Curve> list = new List<Curve>();
			// Everything is built inside a subtransaction that is rolled back, so the document is
			// left unchanged. SubTransaction requires an open Transaction.
			using (SubTransaction subTransaction = new SubTransaction(revitDoc))
			{
				subTransaction.Start();
				DividedSurface dividedSurface = DBUtils.GeometryHelper.creatDividedSurfaceFromFace(revitDoc, aFace, uDist, vDist);
				dividedSurface.AllGridRotation = angle;
				// Regenerate so the rotation is applied before the geometry is read.
				revitDoc.Regenerate();
				Options options = new Options();
				options.ComputeReferences = true;
				options.IncludeNonVisibleObjects = true;
				options.DetailLevel = ViewDetailLevel.Fine;
				GeometryElement geometry = dividedSurface.get_Geometry(options);
				foreach (GeometryObject item in geometry)
				{
					if (item is Curve)
					{
						// Cloned because the source geometry belongs to an element that is deleted
						// and rolled back below.
						list.Add((item as Curve).Clone());
					}
				}
				revitDoc.Delete(dividedSurface.Id);
				subTransaction.RollBack();
			}
			return list;
		}

		[Obsolete("in BrareRio.DBUtils.GeometryHelper verschoben")]
		public static Tuple<List<Curve>, List<Curve>> getSurfaceGridCurvesUV(Document revitDoc, Face aFace, double uDist, double vDist, double angle = 0.0)
		{
			List<Curve> list = new List<Curve>();
			List<Curve> list2 = new List<Curve>();
			using (SubTransaction subTransaction = new SubTransaction(revitDoc))
			{
				subTransaction.Start();
				Options options = new Options();
				options.ComputeReferences = true;
				options.IncludeNonVisibleObjects = true;
				options.DetailLevel = ViewDetailLevel.Fine;
				DividedSurface dividedSurface = DBUtils.GeometryHelper.creatDividedSurfaceFromFace(revitDoc, aFace, uDist, vDist);
				dividedSurface.AllGridRotation = angle;
				// With the V layout removed, the first pass yields only the U-direction grid
				// curves.
				dividedSurface.VSpacingRule.SetLayoutNone();
				revitDoc.Regenerate();
				GeometryElement geometry = dividedSurface.get_Geometry(options);
				foreach (GeometryObject item in geometry)
				{
					if (item is Curve)
					{
						list.Add((item as Curve).Clone());
					}
				}
				// Second pass swaps which rule is empty, yielding only the V-direction curves.
				dividedSurface.VSpacingRule.SetLayoutMaximumSpacing(vDist, SpacingRuleJustification.End, 0.0, 0.0);
				dividedSurface.USpacingRule.SetLayoutNone();
				revitDoc.Regenerate();
				geometry = dividedSurface.get_Geometry(options);
				foreach (GeometryObject item2 in geometry)
				{
					if (item2 is Curve)
					{
						list2.Add((item2 as Curve).Clone());
					}
				}
				revitDoc.Delete(dividedSurface.Id);
				subTransaction.RollBack();
			}
			return Tuple.Create(list, list2);
		}

		public static bool isAlmostLine(Curve curve, double stPm = 0.0, double endPm = 1.0, double tol = 1E-08)
		{
			double num = endPm - stPm;
			XYZ pt = curve.Evaluate(stPm, normalized: true);
			// Only two interior samples, at one and two thirds, are tested against the chord.
			XYZ pt2 = curve.Evaluate(stPm + 0.3333 * num, normalized: true);
			XYZ pt3 = curve.Evaluate(stPm + 0.6667 * num, normalized: true);
			XYZ pt4 = curve.Evaluate(endPm, normalized: true);
			Line line = Line.CreateBound(pt, pt4);
			if (Utils.Math.isLessOrEqual(line.Distance(pt2), tol))
			{
				return Utils.Math.isLessOrEqual(line.Distance(pt3), tol);
			}
			return false;
		}

		public static bool isAlmostLine(List<XYZ> poly, double tol = 1E-08)
		{
			// Two points are always a line. Otherwise the list is a line when collinear-point
			// removal leaves two.
			if (poly.Count == 2)
			{
				return true;
			}
			List<XYZ> list = removeCollinerarPoints(poly, tol);
			return list.Count == 2;
		}

		public static bool isAlmostArc(Curve curve, double stPm = 0.0, double endPm = 1.0, int nSeg = 10, double tol = 1E-08)
		{
			double num = endPm - stPm;
			XYZ pt = curve.Evaluate(stPm, normalized: true);
			XYZ startPoint = curve.Evaluate(stPm + 0.5 * num, normalized: true);
			XYZ pt2 = curve.Evaluate(endPm, normalized: true);
			// Arc.Create takes the two end points and then a point on the arc, so the midpoint is
			// the third argument.
			Arc arc = Arc.Create(pt, pt2, startPoint);
			bool flag = true;
			double num2 = num / nSeg;
			// Only the nSeg - 1 interior samples are tested. The end points and midpoint lie on
			// the arc by construction.
			for (int i = 1; i < nSeg; i++)
			{
				double stPm2 = stPm + i * num2;
				XYZ pt3 = curve.Evaluate(stPm2, normalized: true);
				double num3 = arc.Distance(pt3);
				if (Utils.Math.isGreater(num3, tol))
				{
					flag = false;
					break;
				}
			}
			return flag;
		}

		public static bool isAlmostArc(List<XYZ> poly, double tol = 1E-08)
		{
			if (poly.Count < 3)
			{
				return false;
			}
			// The last point is dropped as a duplicate of the first for closed input. For open
			// input it is reinserted at index 1, so the end points come first among the candidate
			// points. For example, p0..p4 becomes p0, p4, p1, p2, p3.
			List<XYZ> list = poly.Take(poly.Count - 1).ToList();
			if (!poly.First().IsEqual(poly.Last(), tol))
			{
				list.Insert(1, poly.Last());
			}
			Tuple<XYZ, XYZ, XYZ> tuple = DBUtils.CurveGeometryHelper.findThreeNoncollinearPoints(list);
			if (tuple == null)
			{
				return false;
			}
			Arc arc = Arc.Create(tuple.Item1, tuple.Item2, tuple.Item3);
			bool flag = true;
			// The first point is skipped: it is either a fitting point or equal to the last one.
			foreach (XYZ item in poly.Skip(1))
			{
				double num = arc.Distance(item);
				if (Utils.Math.isGreater(num, tol))
				{
					flag = false;
					break;
				}
			}
			return flag;
		}

		/// <summary>
		/// Fits one arc through the start, quarter and midpoint, and another through the midpoint,
		/// three-quarter point and end. Each is accepted only if its sampled points lie on the
		/// curve.
		/// </summary>
		private static bool isAlmostTwoArcs(Curve curve, double stPm = 0.0, double endPm = 1.0, int nSeg = 10, double tol = 1E-08)
		{
			double num = endPm - stPm;
			XYZ pt = curve.Evaluate(stPm, normalized: true);
			XYZ pt2 = curve.Evaluate(stPm + 0.5 * num, normalized: true);
			XYZ pt3 = curve.Evaluate(endPm, normalized: true);
			bool flag = true;
			double num2 = num / nSeg;
			Arc arc = Arc.Create(pt, pt2, curve.Evaluate(stPm + 0.25 * num, normalized: true));
			for (int i = 1; i < nSeg; i++)
			{
				double value = stPm + i * num2;
				XYZ pt4 = arc.Evaluate(value, normalized: true);
				double num3 = curve.Distance(pt4);
				if (!Utils.Math.isAlmostEqualTo(num3, 0.0, tol))
				{
					flag = false;
					break;
				}
			}
			if (flag)
			{
				Arc arc2 = Arc.Create(pt2, pt3, curve.Evaluate(stPm + 0.75 * num, normalized: true));
				for (int j = 1; j < nSeg; j++)
				{
					double value2 = stPm + j * num2;
					XYZ pt5 = arc2.Evaluate(value2, normalized: true);
					double num4 = curve.Distance(pt5);
					if (!Utils.Math.isAlmostEqualTo(num4, 0.0, tol))
					{
						flag = false;
						break;
					}
				}
			}
			return flag;
		}

		public static List<Curve> toLines(IEnumerable<Curve> curves, double extTol = 0.1, bool isRelativeTol = false)
		{
			List<Curve> list = new List<Curve>();
			foreach (Curve curf in curves)
			{
				List<Curve> collection = toLines(curf, extTol, isRelativeTol);
				if (collection.Any())
				{
					list.AddRange(collection);
				}
			}
			return list;
		}

		public static List<Curve> toLines(Curve cv, double extTol = 0.1, bool isRelativeTol = false)
		{
			List<Curve> list = new List<Curve>();
			// Exact type test, so only Line itself is passed through unchanged.
			if (cv.GetType() == typeof(Line))
			{
				list.Add(cv);
			}
			else
			{
				double tol = (isRelativeTol ? getAbsoluteTolerance(cv, 0.0, 1.0, extTol) : extTol);
				List<Curve> list2 = simplifyComplexCurve(cv, 0.0, 1.0, extTol, tol, isRelativeTol, arcsAreValid: false);
				foreach (Curve item in list2)
				{
					if (item.GetType() == typeof(Line))
					{
						list.Add(item);
					}
					else
					{
						// Arcs left by the simplification are replaced by their tessellation
						// polyline.
						list.AddRange(xyzSet2curveSet(item.Tessellate(), false));
					}
				}
			}
			return list;
		}

		public static List<Curve> toBasicCurves(IEnumerable<Curve> curves, double extTol = 0.1, bool isRelativeTol = false)
		{
			List<Curve> list = new List<Curve>();
			foreach (Curve curf in curves)
			{
				List<Curve> collection = toBasicCurves(curf, extTol, isRelativeTol);
				if (collection.Any())
				{
					list.AddRange(collection);
				}
			}
			return list;
		}

		public static List<Curve> toBasicCurves(Curve cv, double extTol = 0.1, bool isRelativeTol = false)
		{
			List<Curve> list = new List<Curve>();
			if (cv.GetType() == typeof(Line))
			{
				list.Add(cv);
			}
			else if (cv.GetType() == typeof(Arc))
			{
				// An unbound arc is a full circle and is split into bound arcs.
				if (cv.IsBound)
				{
					double tol = (isRelativeTol ? getAbsoluteTolerance(cv, 0.0, 1.0, extTol) : extTol);
					// A bound arc whose sagitta is within tolerance becomes its chord.
					if (isAlmostLine(cv, 0.0, 1.0, tol))
					{
						list.Add(Line.CreateBound(cv.GetEndPoint(0), cv.GetEndPoint(1)));
					}
					else
					{
						list.Add(cv);
					}
				}
				else
				{
					list.AddRange(DBUtils.CurveGeometryHelper.splitUnboundArc(cv as Arc));
				}
			}
			else if (cv.GetType() == typeof(Ellipse))
			{
				list.AddRange(approximateAsArcSegments(cv as Ellipse));
			}
			else
			{
				double tol2 = (isRelativeTol ? getAbsoluteTolerance(cv, 0.0, 1.0, extTol) : extTol);
				list.AddRange(simplifyComplexCurve(cv, 0.0, 1.0, extTol, tol2, isRelativeTol, arcsAreValid: true));
			}
			return list;
		}

		private static List<Curve> simplifyComplexCurve(Curve cv, double stPm, double endPm, double relTol, double absTol, bool isRelativeTol, bool arcsAreValid)
		{
			List<Curve> list = new List<Curve>();
			double num = endPm - stPm;
			XYZ pt = cv.Evaluate(stPm, normalized: true);
			XYZ pt2 = cv.Evaluate(stPm + num * 0.5, normalized: true);
			XYZ pt3 = cv.Evaluate(endPm, normalized: true);
			if (isAlmostLine(cv, stPm, endPm, absTol))
			{
				list.Add(Line.CreateBound(pt, pt3));
				return list;
			}
			if (arcsAreValid)
			{
				// Arc.Create needs three non-collinear points, so the chord directions from the
				// midpoint are checked for parallelism before any arc is tried.
				bool flag = !DBUtils.GeometryHelper.isParallel((pt2 - pt).Normalize(), (pt2 - pt3).Normalize());
				if (flag && isAlmostArc(cv, stPm, endPm, 10, absTol))
				{
					Arc item = Arc.Create(pt, pt3, pt2);
					list.Add(item);
					return list;
				}
			}
			// Bisects the normalized range until a piece is a line or an arc. Below this span the
			// piece is tessellated instead, which ends the recursion.
			if (Utils.Math.isGreaterOrEqual(0.5 * num, 2.0 * GeomFunc.ShortCurveTolerance))
			{
				// With a relative tolerance each half gets its own absolute tolerance, measured
				// against that half's chord.
				double tol = (isRelativeTol ? getAbsoluteTolerance(cv, stPm, stPm + num * 0.5, relTol) : relTol);
				List<Curve> list2 = simplifyComplexCurve(cv, stPm, stPm + num * 0.5, relTol, tol, isRelativeTol, arcsAreValid);
				if (list2.Any())
				{
					list.AddRange(list2);
				}
				double tol2 = (isRelativeTol ? getAbsoluteTolerance(cv, stPm + num * 0.5, endPm, relTol) : relTol);
				List<Curve> list3 = simplifyComplexCurve(cv, stPm + num * 0.5, endPm, relTol, tol2, isRelativeTol, arcsAreValid);
				if (list3.Any())
				{
					list.AddRange(list3);
				}
			}
			else
			{
				// MakeBound takes raw parameters, hence the conversion from the normalized stPm
				// and endPm.
				Curve curve = cv.Clone();
				curve.MakeBound(cv.ComputeRawParameter(stPm), cv.ComputeRawParameter(endPm));
				List<XYZ> source = curve.Tessellate().ToList();
				source = preprocessAccordingRevitCurveTolerance(source, absTol);
				List<Curve> collection = xyzSet2curveSet(source, false);
				list.AddRange(collection);
			}
			return list;
		}

		/// <summary>
		/// Turns a relative tolerance into an absolute one from how far the curve bows away from
		/// its chord over [stPm, endPm].
		/// </summary>
		private static double getAbsoluteTolerance(Curve curve, double stPm, double endPm, double relTol, int nSeg = 10)
		{
			double num = endPm - stPm;
			XYZ pt = curve.Evaluate(stPm, normalized: true);
			XYZ pt2 = curve.Evaluate(endPm, normalized: true);
			Line line = Line.CreateBound(pt, pt2);
			double num2 = num / nSeg;
			double num3 = double.NegativeInfinity;
			for (int i = 1; i < nSeg - 1; i++)
			{
				double stPm2 = stPm + i * num2;
				XYZ pt3 = curve.Evaluate(stPm2, normalized: true);
				double num4 = line.Distance(pt3);
				if (Utils.Math.isGreater(num4, num3))
				{
					num3 = num4;
				}
			}
			// Maximum chord deviation scaled by relTol, never below 0.001. A deviation of 0.5 with
			// relTol 0.1 gives 0.05. With nSeg below 3 no point is sampled and the result is
			// 0.001.
			double num5 = Math.Max(num3 * relTol, 0.001);
			return num5;
		}

		/// <summary>
		/// Returns null whenever a construction step fails to intersect or project. Otherwise it
		/// returns four arcs in order around the ellipse, and param holds the four junction
		/// parameters.
		/// </summary>
		private static IList<Curve> approximateAsArcSegmentsUnbound(Ellipse ellipse, out IList<double> param)
		{
			List<Curve> list = new List<Curve>(4);
			param = new List<double>();
			XYZ center = ellipse.Center;
			double num;
			double num2;
			XYZ xdir;
			XYZ xYZ;
			if (ellipse.RadiusX > ellipse.RadiusY)
			{
				num = ellipse.RadiusX;
				num2 = ellipse.RadiusY;
				xdir = ellipse.XDirection;
				xYZ = ellipse.YDirection;
			}
			else
			{
				num = ellipse.RadiusY;
				num2 = ellipse.RadiusX;
				xdir = ellipse.YDirection;
				xYZ = ellipse.XDirection;
			}
			// The four-arc construction: major vertex, minor vertex, then a point on the chord
			// between them lying |a - b| from the minor vertex. For a = 5 and b = 3 that point is
			// 2 along the chord from the minor vertex.
			XYZ xYZ2 = center + num * xdir;
			XYZ xYZ3 = center + num2 * xYZ;
			XYZ xYZ4 = xYZ2 - xYZ3;
			XYZ xYZ5 = xYZ3 + (xYZ4.Normalize() * Math.Abs(num - num2));
			XYZ source = xYZ2 - xYZ5;
			XYZ origin = xYZ5 + source * 0.5;
			XYZ vector = (xYZ5 - origin).Normalize();
			double num3 = 100.0;
			// The direction rotated a quarter turn about the normal, taken at the midpoint, is the
			// perpendicular bisector of that point and the major vertex. Its crossing with the
			// minor-axis line gives the centre used for the arc through the minor vertex.
			Transform transform = Transform.CreateRotationAtPoint(ellipse.Normal, Math.PI / 2.0, origin);
			XYZ direction = transform.OfVector(vector);
			// Construction lines reach only 100 units each way. If the crossing lies farther out,
			// Intersect reports Disjoint and the method returns null.
			Line curve = Line.CreateBound(origin - direction * num3, origin + direction * num3);
			Line curve2 = Line.CreateBound(center + xYZ * num3, center - xYZ * num3);
			SetComparisonResult setComparisonResult = curve.Intersect(curve2, out var resultArray);
			if (setComparisonResult == SetComparisonResult.Disjoint)
			{
				return null;
			}
			XYZ xyzPoint = resultArray[0].XYZPoint;
			IntersectionResult intersectionResult = ellipse.Project(xYZ2);
			if (intersectionResult == null)
			{
				return null;
			}
			double parameter = intersectionResult.Parameter;
			Line curve3 = Line.CreateBound(xyzPoint - direction * num3, xyzPoint + direction * num3);
			SetComparisonResult setComparisonResult2 = ellipse.Intersect(curve3, out var resultArray2);
			if (setComparisonResult2 == SetComparisonResult.Disjoint)
			{
				return null;
			}
			double num4 = double.PositiveInfinity;
			XYZ xYZ6 = null;
			// Of the crossings with the ellipse, the one with the smallest parameter is taken as
			// the junction point.
			for (int i = 0; i < resultArray2.Size; i++)
			{
				IntersectionResult intersectionResult2 = resultArray2[i];
				if (intersectionResult2.UVPoint.U < num4)
				{
					xYZ6 = intersectionResult2.XYZPoint;
					num4 = intersectionResult2.UVPoint.U;
				}
			}
			// Parameters from here on are offsets from the major vertex's parameter. They are
			// added back when written to param.
			num4 -= parameter;
			// Reflecting through the plane whose normal is the major axis mirrors the junction
			// point across the minor axis.
			Plane obj = Plane.CreateByNormalAndOrigin(-xdir, center);
			Transform transform2 = Transform.CreateReflection(obj);
			XYZ xyzPointByReflection = transform2.OfPoint(xYZ6);
			IntersectionResult intersectionResult3 = ellipse.Project(xyzPointByReflection);
			if (intersectionResult3 == null)
			{
				return null;
			}
			double num5 = intersectionResult3.Parameter - parameter;
			double num6 = num5 + num4 * 2.0;
			double num7 = num6 + num5 - num4;
			XYZ pointA = ellipse.Evaluate(parameter + num6, normalized: false);
			XYZ pointB = ellipse.Evaluate(parameter + num7, normalized: false);
			Arc arc = Arc.Create(pointB, xYZ6, xYZ2);
			Arc arc2 = Arc.Create(xYZ6, xyzPointByReflection, xYZ3);
			Arc arc3 = Arc.Create(xyzPointByReflection, pointA, center - num * xdir);
			Arc arc4 = Arc.Create(pointA, pointB, center - num2 * xYZ);
			list.Add(arc);
			list.Add(arc2);
			list.Add(arc3);
			list.Add(arc4);
			param.Add(num4 + parameter);
			param.Add(num5 + parameter);
			param.Add(num6 + parameter);
			param.Add(num7 + parameter);
			return list;
		}
	}
}
