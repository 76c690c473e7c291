using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Revit.ExtensionMethods;

namespace BrareRio.Revit.Geometry
{
	public static partial class GeomFunc
	{
		/// <summary>
		/// Builds a divided surface on the face with the given spacings and rotation, regenerates,
		/// and clones every Curve in its geometry. The element is then deleted and the
		/// subtransaction rolled back, so only the cloned curves leave the method.
		/// </summary>
		[Obsolete("in BrareRio.DBUtils.GeometryHelper verschoben")]
		public static List<Curve> getSurfaceGridCurves(Document revitDoc, Face aFace, double uDist, double vDist, double angle = 0.0)
		{
			List<Curve> gridCurves = new List<Curve>();
			// A Revit SubTransaction can only start inside an already open Transaction on
			// revitDoc, so callers must have one running.
			using (SubTransaction subTransaction = new SubTransaction(revitDoc))
			{
				subTransaction.Start();
				DividedSurface dividedSurface = DBUtils.GeometryHelper.creatDividedSurfaceFromFace(revitDoc, aFace, uDist, vDist);
				dividedSurface.AllGridRotation = angle;
				// Without this regeneration, get_Geometry would not yet reflect the new divided
				// surface and its rotation.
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
						gridCurves.Add((item as Curve).Clone());
					}
				}
				revitDoc.Delete(dividedSurface.Id);
				subTransaction.RollBack();
			}
			return gridCurves;
		}

		/// <summary>
		/// Reads the grid twice from one divided surface: first with the V layout switched off, so
		/// only the U-family curves remain, then with V restored and U switched off. The two lists
		/// are returned as Item1 (U) and Item2 (V).
		/// </summary>
		[Obsolete("in BrareRio.DBUtils.GeometryHelper verschoben")]
		public static Tuple<List<Curve>, List<Curve>> getSurfaceGridCurvesUV(Document revitDoc, Face aFace, double uDist, double vDist, double angle = 0.0)
		{
			List<Curve> uCurves = new List<Curve>();
			List<Curve> vCurves = new List<Curve>();
			using (SubTransaction subTransaction = new SubTransaction(revitDoc))
			{
				subTransaction.Start();
				Options options = new Options();
				options.ComputeReferences = true;
				options.IncludeNonVisibleObjects = true;
				options.DetailLevel = ViewDetailLevel.Fine;
				DividedSurface dividedSurface = DBUtils.GeometryHelper.creatDividedSurfaceFromFace(revitDoc, aFace, uDist, vDist);
				dividedSurface.AllGridRotation = angle;
				dividedSurface.VSpacingRule.SetLayoutNone();
				revitDoc.Regenerate();
				GeometryElement geometry = dividedSurface.get_Geometry(options);
				foreach (GeometryObject item in geometry)
				{
					if (item is Curve)
					{
						uCurves.Add((item as Curve).Clone());
					}
				}
				// Restores V as a maximum-spacing layout of vDist with End justification and zero
				// offsets, whatever layout the surface was created with.
				dividedSurface.VSpacingRule.SetLayoutMaximumSpacing(vDist, SpacingRuleJustification.End, 0.0, 0.0);
				dividedSurface.USpacingRule.SetLayoutNone();
				revitDoc.Regenerate();
				geometry = dividedSurface.get_Geometry(options);
				foreach (GeometryObject item in geometry)
				{
					if (item is Curve)
					{
						vCurves.Add((item as Curve).Clone());
					}
				}
				revitDoc.Delete(dividedSurface.Id);
				subTransaction.RollBack();
			}
			return Tuple.Create(uCurves, vCurves);
		}

		/// <summary>
		/// Treats the span as straight when the points at about 1/3 and 2/3 of it lie within tol of
		/// the chord between its end points. For stPm 0.5 and endPm 1 the samples are at about
		/// 0.667 and 0.833. Only these two points are checked.
		/// </summary>
		public static bool isAlmostLine(Curve curve, double stPm = 0.0, double endPm = 1.0, double tol = 1E-08)
		{
			double range = endPm - stPm;
			XYZ startPt = curve.Evaluate(stPm, normalized: true);
			XYZ oneThirdPt = curve.Evaluate(stPm + 0.3333 * range, normalized: true);
			XYZ twoThirdsPt = curve.Evaluate(stPm + 0.6667 * range, normalized: true);
			XYZ endPt = curve.Evaluate(endPm, normalized: true);
			Line chord = Line.CreateBound(startPt, endPt);
			if (Utils.Math.isLessOrEqual(chord.Distance(oneThirdPt), tol))
			{
				return Utils.Math.isLessOrEqual(chord.Distance(twoThirdsPt), tol);
			}
			return false;
		}

		/// <summary>
		/// Two points always count as a line. Otherwise the polyline must reduce to exactly two
		/// points after removeCollinerarPoints with the same tol.
		/// </summary>
		public static bool isAlmostLine(List<XYZ> poly, double tol = 1E-08)
		{
			if (poly.Count == 2)
			{
				return true;
			}
			return removeCollinerarPoints(poly, tol).Count == 2;
		}

		/// <summary>
		/// Fits an arc through the start, middle and end of the span, then checks the nSeg-1 evenly
		/// spaced interior points against it. The check stops at the first point farther than tol.
		/// With nSeg 10 on 0..1, it samples 0.1 through 0.9. Arc.Create rejects three collinear
		/// points, and simplifyComplexCurve tests for that before calling this method.
		/// </summary>
		public static bool isAlmostArc(Curve curve, double stPm = 0.0, double endPm = 1.0, int nSeg = 10, double tol = 1E-08)
		{
			double range = endPm - stPm;
			XYZ startPt = curve.Evaluate(stPm, normalized: true);
			XYZ midPt = curve.Evaluate(stPm + 0.5 * range, normalized: true);
			XYZ endPt = curve.Evaluate(endPm, normalized: true);
			Arc arc = Arc.Create(startPt, endPt, midPt);
			bool isArc = true;
			double step = range / nSeg;
			for (int i = 1; i < nSeg; i++)
			{
				double param = stPm + i * step;
				XYZ samplePt = curve.Evaluate(param, normalized: true);
				double dist = arc.Distance(samplePt);
				if (Utils.Math.isGreater(dist, tol))
				{
					isArc = false;
					break;
				}
			}
			return isArc;
		}

		/// <summary>
		/// Fewer than three points cannot define an arc. The last point is left out of the
		/// candidates, and for an open polyline it is placed second so the end point is offered
		/// early to findThreeNoncollinearPoints. Every point after the first must then lie within
		/// tol of the fitted arc. The method returns false when no three noncollinear points exist.
		/// </summary>
		public static bool isAlmostArc(List<XYZ> poly, double tol = 1E-08)
		{
			if (poly.Count < 3)
			{
				return false;
			}
			List<XYZ> candidates = poly.Take(poly.Count - 1).ToList();
			if (!poly.First().IsEqual(poly.Last(), tol))
			{
				candidates.Insert(1, poly.Last());
			}
			Tuple<XYZ, XYZ, XYZ> fitPts = DBUtils.CurveGeometryHelper.findThreeNoncollinearPoints(candidates);
			if (fitPts == null)
			{
				return false;
			}
			Arc arc = Arc.Create(fitPts.Item1, fitPts.Item2, fitPts.Item3);
			bool isArc = true;
			foreach (XYZ item in poly.Skip(1))
			{
				double dist = arc.Distance(item);
				if (Utils.Math.isGreater(dist, tol))
				{
					isArc = false;
					break;
				}
			}
			return isArc;
		}

		/// <summary>
		/// Fits one arc through start, middle and quarter point, and one through middle, end and
		/// three-quarter point. Each arc is evaluated at the normalized parameters of the full
		/// span, and every resulting point must lie on the curve within tol. The second arc is only
		/// checked if the first one passes.
		/// </summary>
		private static bool isAlmostTwoArcs(Curve curve, double stPm = 0.0, double endPm = 1.0, int nSeg = 10, double tol = 1E-08)
		{
			double range = endPm - stPm;
			XYZ startPt = curve.Evaluate(stPm, normalized: true);
			XYZ midPt = curve.Evaluate(stPm + 0.5 * range, normalized: true);
			XYZ endPt = curve.Evaluate(endPm, normalized: true);
			bool isTwoArcs = true;
			double step = range / nSeg;
			Arc firstArc = Arc.Create(startPt, midPt, curve.Evaluate(stPm + 0.25 * range, normalized: true));
			for (int i = 1; i < nSeg; i++)
			{
				double param = stPm + i * step;
				XYZ arcPt = firstArc.Evaluate(param, normalized: true);
				double dist = curve.Distance(arcPt);
				if (!Utils.Math.isAlmostEqualTo(dist, 0.0, tol))
				{
					isTwoArcs = false;
					break;
				}
			}
			if (isTwoArcs)
			{
				Arc secondArc = Arc.Create(midPt, endPt, curve.Evaluate(stPm + 0.75 * range, normalized: true));
				for (int j = 1; j < nSeg; j++)
				{
					double param = stPm + j * step;
					XYZ arcPt = secondArc.Evaluate(param, normalized: true);
					double dist = curve.Distance(arcPt);
					if (!Utils.Math.isAlmostEqualTo(dist, 0.0, tol))
					{
						isTwoArcs = false;
						break;
					}
				}
			}
			return isTwoArcs;
		}

		/// <summary>
		/// Concatenates the per-curve results in input order. Each curve gets its own tolerance.
		/// </summary>
		public static List<Curve> toLines(IEnumerable<Curve> curves, double extTol = 0.1, bool isRelativeTol = false)
		{
			List<Curve> lines = new List<Curve>();
			foreach (Curve curve in curves)
			{
				List<Curve> curveLines = toLines(curve, extTol, isRelativeTol);
				if (curveLines.Any())
				{
					lines.AddRange(curveLines);
				}
			}
			return lines;
		}

		/// <summary>
		/// A Line passes through unchanged. Any other type is simplified with arcs disallowed, and
		/// any piece that still is not a Line is tessellated and joined into straight segments. In
		/// relative mode, extTol is a fraction of the whole curve's chord deviation.
		/// </summary>
		public static List<Curve> toLines(Curve cv, double extTol = 0.1, bool isRelativeTol = false)
		{
			List<Curve> lines = new List<Curve>();
			if (cv.GetType() == typeof(Line))
			{
				lines.Add(cv);
			}
			else
			{
				double tol = (isRelativeTol ? getAbsoluteTolerance(cv, 0.0, 1.0, extTol) : extTol);
				List<Curve> pieces = simplifyComplexCurve(cv, 0.0, 1.0, extTol, tol, isRelativeTol, arcsAreValid: false);
				foreach (Curve item in pieces)
				{
					if (item.GetType() == typeof(Line))
					{
						lines.Add(item);
					}
					else
					{
						lines.AddRange(xyzSet2curveSet(item.Tessellate(), false));
					}
				}
			}
			return lines;
		}

		public static List<Curve> toBasicCurves(IEnumerable<Curve> curves, double extTol = 0.1, bool isRelativeTol = false)
		{
			List<Curve> basicCurves = new List<Curve>();
			foreach (Curve curve in curves)
			{
				List<Curve> curvePieces = toBasicCurves(curve, extTol, isRelativeTol);
				if (curvePieces.Any())
				{
					basicCurves.AddRange(curvePieces);
				}
			}
			return basicCurves;
		}

		/// <summary>
		/// A Line is kept as it is. A bound Arc is replaced by its chord when it is within
		/// tolerance of straight, and an unbound Arc is split by splitUnboundArc. An Ellipse goes
		/// to approximateAsArcSegments. Every other type is simplified with arcs allowed.
		/// </summary>
		public static List<Curve> toBasicCurves(Curve cv, double extTol = 0.1, bool isRelativeTol = false)
		{
			List<Curve> basicCurves = new List<Curve>();
			if (cv.GetType() == typeof(Line))
			{
				basicCurves.Add(cv);
			}
			else if (cv.GetType() == typeof(Arc))
			{
				if (cv.IsBound)
				{
					double tol = (isRelativeTol ? getAbsoluteTolerance(cv, 0.0, 1.0, extTol) : extTol);
					if (isAlmostLine(cv, 0.0, 1.0, tol))
					{
						basicCurves.Add(Line.CreateBound(cv.GetEndPoint(0), cv.GetEndPoint(1)));
					}
					else
					{
						basicCurves.Add(cv);
					}
				}
				else
				{
					basicCurves.AddRange(DBUtils.CurveGeometryHelper.splitUnboundArc(cv as Arc));
				}
			}
			else if (cv.GetType() == typeof(Ellipse))
			{
				basicCurves.AddRange(approximateAsArcSegments(cv as Ellipse));
			}
			else
			{
				double tol = (isRelativeTol ? getAbsoluteTolerance(cv, 0.0, 1.0, extTol) : extTol);
				basicCurves.AddRange(simplifyComplexCurve(cv, 0.0, 1.0, extTol, tol, isRelativeTol, arcsAreValid: true));
			}
			return basicCurves;
		}

		/// <summary>
		/// Works recursively on the normalized span stPm..endPm. relTol is passed unchanged to
		/// every level, while absTol is recomputed for each half when isRelativeTol is set. The
		/// pieces come out in parameter order: the first half's pieces come before the second
		/// half's.
		/// </summary>
		private static List<Curve> simplifyComplexCurve(Curve cv, double stPm, double endPm, double relTol, double absTol, bool isRelativeTol, bool arcsAreValid)
		{
			List<Curve> pieces = new List<Curve>();
			double range = endPm - stPm;
			XYZ startPt = cv.Evaluate(stPm, normalized: true);
			XYZ midPt = cv.Evaluate(stPm + range * 0.5, normalized: true);
			XYZ endPt = cv.Evaluate(endPm, normalized: true);
			if (isAlmostLine(cv, stPm, endPm, absTol))
			{
				pieces.Add(Line.CreateBound(startPt, endPt));
				return pieces;
			}
			if (arcsAreValid)
			{
				// If start→mid and end→mid are parallel, the three points are collinear and
				// Arc.Create would fail, so the arc test is skipped.
				bool canBeArc = !DBUtils.GeometryHelper.isParallel((midPt - startPt).Normalize(), (midPt - endPt).Normalize());
				if (canBeArc && isAlmostArc(cv, stPm, endPm, 10, absTol))
				{
					pieces.Add(Arc.Create(startPt, endPt, midPt));
					return pieces;
				}
			}
			// Splits only while half the normalized span is at least twice ShortCurveTolerance.
			// For example, 0..1 becomes 0..0.5 and 0.5..1, and each half is simplified again.
			if (Utils.Math.isGreaterOrEqual(0.5 * range, 2.0 * GeomFunc.ShortCurveTolerance))
			{
				double firstTol = (isRelativeTol ? getAbsoluteTolerance(cv, stPm, stPm + range * 0.5, relTol) : relTol);
				List<Curve> firstHalf = simplifyComplexCurve(cv, stPm, stPm + range * 0.5, relTol, firstTol, isRelativeTol, arcsAreValid);
				if (firstHalf.Any())
				{
					pieces.AddRange(firstHalf);
				}
				double secondTol = (isRelativeTol ? getAbsoluteTolerance(cv, stPm + range * 0.5, endPm, relTol) : relTol);
				List<Curve> secondHalf = simplifyComplexCurve(cv, stPm + range * 0.5, endPm, relTol, secondTol, isRelativeTol, arcsAreValid);
				if (secondHalf.Any())
				{
					pieces.AddRange(secondHalf);
				}
			}
			else
			{
				// When the span is too short to split further, a clone is bound to the raw
				// parameters of the span and tessellated. The points are filtered with absTol and
				// then connected into curves.
				Curve boundPiece = cv.Clone();
				boundPiece.MakeBound(cv.ComputeRawParameter(stPm), cv.ComputeRawParameter(endPm));
				List<XYZ> piecePts = boundPiece.Tessellate().ToList();
				piecePts = preprocessAccordingRevitCurveTolerance(piecePts, absTol);
				pieces.AddRange(xyzSet2curveSet(piecePts, false));
			}
			return pieces;
		}

		/// <summary>
		/// Samples i = 1 to nSeg-2 of the span, so with nSeg 10 the points at 0.1 through 0.8 are
		/// measured against the chord, and the point at 0.9 is not.
		/// </summary>
		private static double getAbsoluteTolerance(Curve curve, double stPm, double endPm, double relTol, int nSeg = 10)
		{
			double range = endPm - stPm;
			XYZ startPt = curve.Evaluate(stPm, normalized: true);
			XYZ endPt = curve.Evaluate(endPm, normalized: true);
			Line chord = Line.CreateBound(startPt, endPt);
			double step = range / nSeg;
			double maxDeviation = double.NegativeInfinity;
			for (int i = 1; i < nSeg - 1; i++)
			{
				double param = stPm + i * step;
				XYZ samplePt = curve.Evaluate(param, normalized: true);
				double deviation = chord.Distance(samplePt);
				if (Utils.Math.isGreater(deviation, maxDeviation))
				{
					maxDeviation = deviation;
				}
			}
			// Maximum chord deviation scaled by relTol, never below 0.001. A deviation of 0.5 with
			// relTol 0.1 gives 0.05. With nSeg below 3 no point is sampled and the result is
			// 0.001.
			return Math.Max(maxDeviation * relTol, 0.001);
		}

		/// <summary>
		/// Approximates the full ellipse with four arcs, one through each vertex, by a four-centre
		/// construction in the ellipse plane. It returns null when an intersection or projection
		/// fails. On success, param receives the ellipse parameters of the four arc joints, in the
		/// same order as the arcs.
		/// </summary>
		private static IList<Curve> approximateAsArcSegmentsUnbound(Ellipse ellipse, out IList<double> param)
		{
			List<Curve> arcs = new List<Curve>(4);
			param = new List<double>();
			XYZ center = ellipse.Center;
			double majorRadius;
			double minorRadius;
			XYZ majorDir;
			XYZ minorDir;
			// When RadiusX equals RadiusY, the Y axis is taken as the major axis.
			if (ellipse.RadiusX > ellipse.RadiusY)
			{
				majorRadius = ellipse.RadiusX;
				minorRadius = ellipse.RadiusY;
				majorDir = ellipse.XDirection;
				minorDir = ellipse.YDirection;
			}
			else
			{
				majorRadius = ellipse.RadiusY;
				minorRadius = ellipse.RadiusX;
				majorDir = ellipse.YDirection;
				minorDir = ellipse.XDirection;
			}
			XYZ majorVertex = center + majorRadius * majorDir;
			XYZ minorVertex = center + minorRadius * minorDir;
			XYZ vertexChord = majorVertex - minorVertex;
			// The point on the chord from the minor vertex to the major vertex, at distance major
			// minus minor radius from the minor vertex. With radii 3 and 1 it lies 2 units along a
			// chord of about 3.16.
			XYZ chordPt = minorVertex + (vertexChord.Normalize() * Math.Abs(majorRadius - minorRadius));
			XYZ toMajorVertex = majorVertex - chordPt;
			XYZ bisectorPt = chordPt + toMajorVertex * 0.5;
			XYZ towardChordPt = (chordPt - bisectorPt).Normalize();
			double reach = 100.0;
			// Rotating by 90° about the ellipse normal turns the chord direction into the
			// direction of the perpendicular bisector of chordPt–majorVertex.
			Transform quarterTurn = Transform.CreateRotationAtPoint(ellipse.Normal, Math.PI / 2.0, bisectorPt);
			XYZ bisectorDir = quarterTurn.OfVector(towardChordPt);
			Line bisector = Line.CreateBound(bisectorPt - bisectorDir * reach, bisectorPt + bisectorDir * reach);
			// Both helper lines reach 100 units on each side, so intersections farther away than
			// that are not found.
			Line minorAxis = Line.CreateBound(center + minorDir * reach, center - minorDir * reach);
			SetComparisonResult centreIntersect = bisector.Intersect(minorAxis, out var centreHits);
			if (centreIntersect == SetComparisonResult.Disjoint)
			{
				return null;
			}
			// The bisector meets the minor axis at the centre of the arc through the minor vertex.
			XYZ minorArcCentre = centreHits[0].XYZPoint;
			IntersectionResult majorVertexProj = ellipse.Project(majorVertex);
			if (majorVertexProj == null)
			{
				return null;
			}
			double majorParam = majorVertexProj.Parameter;
			Line junctionLine = Line.CreateBound(minorArcCentre - bisectorDir * reach, minorArcCentre + bisectorDir * reach);
			SetComparisonResult junctionIntersect = ellipse.Intersect(junctionLine, out var junctionHits);
			if (junctionIntersect == SetComparisonResult.Disjoint)
			{
				return null;
			}
			// Among the hits of the line through that centre with the ellipse, the one with the
			// smallest U parameter becomes the first joint.
			double junctionParam = double.PositiveInfinity;
			XYZ junctionPt = null;
			for (int i = 0; i < junctionHits.Size; i++)
			{
				IntersectionResult hit = junctionHits[i];
				if (hit.UVPoint.U < junctionParam)
				{
					junctionPt = hit.XYZPoint;
					junctionParam = hit.UVPoint.U;
				}
			}
			// From here on, parameters are measured from the major vertex's parameter.
			junctionParam -= majorParam;
			Plane mirrorPlane = Plane.CreateByNormalAndOrigin(-majorDir, center);
			Transform reflection = Transform.CreateReflection(mirrorPlane);
			// Reflecting across the plane through the centre with normal along the major axis
			// gives the joint on the other side of the minor axis.
			XYZ xyzPointByReflection = reflection.OfPoint(junctionPt);
			IntersectionResult mirroredProj = ellipse.Project(xyzPointByReflection);
			if (mirroredProj == null)
			{
				return null;
			}
			double mirroredParam = mirroredProj.Parameter - majorParam;
			// The remaining two joints are derived from the relative values j and m. For j 0.5 and
			// m 2.6, paramA is 3.6 and paramB is 5.7.
			double paramA = mirroredParam + junctionParam * 2.0;
			double paramB = paramA + mirroredParam - junctionParam;
			XYZ pointA = ellipse.Evaluate(majorParam + paramA, normalized: false);
			XYZ pointB = ellipse.Evaluate(majorParam + paramB, normalized: false);
			Arc arc = Arc.Create(pointB, junctionPt, majorVertex);
			Arc arc2 = Arc.Create(junctionPt, xyzPointByReflection, minorVertex);
			Arc arc3 = Arc.Create(xyzPointByReflection, pointA, center - majorRadius * majorDir);
			Arc arc4 = Arc.Create(pointA, pointB, center - minorRadius * minorDir);
			arcs.Add(arc);
			arcs.Add(arc2);
			arcs.Add(arc3);
			arcs.Add(arc4);
			param.Add(junctionParam + majorParam);
			param.Add(mirroredParam + majorParam);
			param.Add(paramA + majorParam);
			param.Add(paramB + majorParam);
			return arcs;
		}
	}
}
