/*
 * Turns a Revit curve into the matching exportable geometry: lines become straights, arcs become
 * circles or three-point arcs, Hermite and NURBS splines keep their control data, and bound
 * ellipses are sampled into a Hermite spline. createCurveExportable is the only public entry point
 * and hands each curve to one private builder. It returns null for any curve type it does not
 * handle.
 */
using System;
using System.Collections.Generic;
using BrareRio.Analysis.Exportables;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis.Exportables
{
    static internal class CurveExportableCreator
    {

        /// <summary>
        /// Returns a suited IExportable implementation for the given curve
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        public static IExportable createCurveExportable(Autodesk.Revit.DB.Curve curve)
        {
            // Line and Arc are matched by exact runtime type, so a subtype of either is not caught
            // here; it falls through to the later `is` checks and may end up returning null. A
            // null curve throws on GetType.
            if (curve.GetType() == typeof(Autodesk.Revit.DB.Line))
            {
                return createLineExportable(curve as Autodesk.Revit.DB.Line);
            }
            else if (curve.GetType() == typeof(Autodesk.Revit.DB.Arc))
            {
                return createArcExportable(curve as Autodesk.Revit.DB.Arc);
            }
            else if (curve is Autodesk.Revit.DB.HermiteSpline)
            {
                // HermiteSpline is checked before NurbSpline, so a curve that is both is built as
                // a Hermite spline.
                return createHermiteSplineExportable(curve as Autodesk.Revit.DB.HermiteSpline);
            }
            else if (curve is Autodesk.Revit.DB.Ellipse)
            {
                return createEllipseExportable(curve as Autodesk.Revit.DB.Ellipse);
            }
            else if (curve is Autodesk.Revit.DB.NurbSpline)
            {
                return createNurbSplineExportable(curve as Autodesk.Revit.DB.NurbSpline);
            }

            // Null here means the caller gets no exportable, and StructuralAreaBoundary then adds
            // no boundary curve.
            return null;
        }

        private static IExportable createLineExportable(Autodesk.Revit.DB.Line line)
        {
            IExportable ex = new Straight(line.GetEndPoint(0), line.GetEndPoint(1));
            return ex;
        }

        /// <summary>
        /// Creates a circle exportable with center, radius and normal
        /// or an Arc exportable with start and end points
        /// </summary>
        /// <param name="arc"></param>
        /// <returns></returns>
        private static IExportable createArcExportable(Autodesk.Revit.DB.Arc arc)
        {
            // A closed circle cannot be defined by start, end and mid point because its start and
            // end coincide, so it is written as center, radius and normal instead.
            if (DBUtils.CurveGeometryHelper.isCircle(arc))
            {
                IExportable ex = new Circle(arc.Center, arc.Radius, arc.Normal);
                return ex;
            }

            // Normalized parameter 0.5 gives the point halfway along the arc, which together with
            // the two end points fixes the arc uniquely.
            var midpoint = arc.Evaluate(0.5, true);
            return new Arc(arc.GetEndPoint(0), arc.GetEndPoint(1), midpoint);
        }

        private static IExportable createHermiteSplineExportable(Autodesk.Revit.DB.HermiteSpline spline)
        {
            var controlPoints = spline.ControlPoints;
            var tangents = spline.Tangents;
            // The parameters are copied into a list of nullable doubles because that is the type
            // the HermiteSpline exportable takes.
            IList<double?> parameters = new List<double?>();
            foreach (double x in spline.Parameters)
            {
                parameters.Add(x);
            }
            IExportable ex = new HermiteSpline(controlPoints, tangents, parameters);
            return ex;
        }

        /// <summary>
        /// Checks the integrity of the NURBS spline
        /// </summary>
        /// <param name="spline"></param>
        /// <returns></returns>
        private static IExportable createNurbSplineExportable(Autodesk.Revit.DB.NurbSpline spline)
        {
            IList<Autodesk.Revit.DB.XYZ> controlPoints = spline.CtrlPoints;
            IList<double> knots = null;
            Debug.rvt_assert(spline.Knots != null && spline.Knots.Size >= 2);  // Brarerio requirement
            if (spline.Knots != null && spline.Knots.Size >= 2)
            {
                knots = new List<double>();
                // The first and last knot are dropped. For example, a knot vector of size 6 adds
                // indices 1 to 4, so four knots are kept; with exactly two knots the list stays
                // empty.
                for (int i = 1; i <= spline.Knots.Size - 2; i++)  // -2: knots in ELBENOR without ends
                {
                    knots.Add(spline.Knots[i]);
                }
            }
            IList<double> weights = null;
            Debug.rvt_assert(spline.Weights != null && spline.Weights.Size == controlPoints.Count);
            // Weights are passed only when there is exactly one per control point; otherwise null
            // is passed and the spline is built without weights.
            if (spline.Weights != null && spline.Weights.Size == controlPoints.Count)
            {
                weights = new List<double>();
                foreach (double d in spline.Weights)
                {
                    weights.Add(d);
                }
            }

            return new NurbSpline(controlPoints, spline.Degree, knots, weights);
        }

        /// <summary>
        /// Returns an Exportable with a HermiteSpline exportable with tangents and control points
        /// </summary>
        /// <param name="ellipse"></param>
        /// <returns>HermiteSpline</returns>
        private static IExportable createEllipseExportable(Autodesk.Revit.DB.Ellipse ellipse)
        {
            if (!ellipse.IsBound)
            { 
                // An unbound ellipse has no end points to tessellate between, so it is rejected
                // rather than approximated.
                throw new InvalidOperationException("Ellipse must be bound.");
            }
            IList<Autodesk.Revit.DB.XYZ> splinePoints = new List<Autodesk.Revit.DB.XYZ>();
            IList<Autodesk.Revit.DB.XYZ> tangents = new List<Autodesk.Revit.DB.XYZ>();
            IList<double?> parameters = new List<double?>();
            foreach (Autodesk.Revit.DB.XYZ glpt in ellipse.Tessellate())
            {
                try
                {
                    // Projecting each tessellation point back onto the ellipse recovers its curve
                    // parameter, which the tangent and the Hermite parameter list both need.
                    Autodesk.Revit.DB.IntersectionResult projPt = ellipse.Project(glpt);
                    if (projPt == null)
                    {
                        Debug.rvt_assert(false);
                        continue;
                    }
                    Autodesk.Revit.DB.XYZ ellPoint = projPt.XYZPoint;
                    Debug.rvt_assert(ellPoint.IsAlmostEqualTo(glpt));
                    double ellParam = projPt.Parameter;
                    // BasisX of the derivatives at a raw (not normalized) parameter is the first
                    // derivative, used as the Hermite tangent.
                    Autodesk.Revit.DB.XYZ ellTangent = ellipse.ComputeDerivatives(ellParam, false).BasisX;
                    // The three lists are filled only after every value has been computed, so a
                    // point that fails is skipped in all three and they stay the same length.
                    splinePoints.Add(ellPoint);
                    tangents.Add(ellTangent);
                    parameters.Add(ellParam);
                }
                catch (Exception e)
                {
                    Debug.rvt_assert(false);
                    Application.Instance.logError("Failed to calculate spline point for ellipse.", e);
                }
            }

            // generate hermite spline as replacement
            return new HermiteSpline(splinePoints, tangents, parameters);
        }

    }
}
