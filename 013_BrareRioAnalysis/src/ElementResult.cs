/*
 * Holds the values of one element for display through a Revit SpatialFieldManager; the point,
 * curve and face subclasses differ only in how they create the field primitive. Callers set domain
 * points and field values per DisplayValue, and AddResult then creates a primitive and pushes the
 * matching points and values into it. The line subclass can also hold smoothed points and values
 * per DisplayValue, and these take precedence. SmootheBendingMoments produces such data by
 * splitting moment values at lateral-force jumps and fitting cubic Bezier segments through each
 * part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
using BrareRio.Analysis;

namespace BrareRio.Analysis
{
    public abstract class ElementResult
    {
        /// <summary>
        /// Holds one FieldValues per DisplayValue; all of them share _domainPoints unless a
        /// subclass overrides GetDomainPoints.
        /// </summary>
        protected Dictionary<DisplayValue, FieldValues> _values;
        protected FieldDomainPoints _domainPoints;
        /// <summary>
        /// Returns the new primitive index, or -1 when the element has no geometry, which makes
        /// AddResult skip the update.
        /// </summary>
        protected abstract int addPrimitive(SpatialFieldManager sfm);

        public ElementResult()
        {
            _values = new Dictionary<DisplayValue, FieldValues>();
        }

        public ICollection<DisplayValue> GetValueTypes()
        {
            return _values.Keys;
        }
        public void SetDomainPoints(FieldDomainPoints domainPoints)
        {
            _domainPoints = domainPoints;
        }
        /// <summary>
        /// Null values are ignored, and setting the same DisplayValue twice throws because
        /// Dictionary.Add rejects duplicate keys.
        /// </summary>
        public void SetValues(DisplayValue valueType, FieldValues values)
        {
            if (values != null)
            {
                _values.Add(valueType, values);
            }
        }
        /// <summary>
        /// Creates a new primitive on every call, even for a DisplayValue already shown, and passes
        /// index through as the result index of UpdateSpatialFieldPrimitive. Nothing is added when
        /// points or values are missing.
        /// </summary>
        public void AddResult(SpatialFieldManager sfm, DisplayValue dv, int index)
        {
            try
            {
                FieldDomainPoints fdp = GetDomainPoints(dv);
                FieldValues values = GetValues(dv);
                if (fdp != null && values != null)
                {
                    int idx = addPrimitive(sfm);
                    if (idx != -1)
                    {
                        sfm.UpdateSpatialFieldPrimitive(idx, fdp, values, index);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception is swallowed and appears in a message box only when DEBUGMODE is
                // set.
                if (ResultsVisualiser.DEBUGMODE)
                {
                    System.Windows.MessageBox.Show(ex.InnerException?.ToString() + "\n" + ex.Message + "\n" + ex.StackTrace, "error while adding stuff to spatialfieldmanager");
                }
            }
        }
        protected virtual FieldDomainPoints GetDomainPoints(DisplayValue dv)
        {
            return _domainPoints;
        }
        protected virtual FieldValues GetValues(DisplayValue valueType)
        {
            FieldValues res = null;
            _values.TryGetValue(valueType, out res);
            return res;
        }
    }

    public class ElementResultPoint : ElementResult
    {
        public XYZ Pt { get; }

        public ElementResultPoint(XYZ p)
        {
            Pt = p;
        }

        /// <summary>
        /// Only checks Pt for null and uses the parameterless overload, so positions come solely
        /// from the domain points.
        /// </summary>
        protected override int addPrimitive(SpatialFieldManager sfm)
        {
            if (Pt == null)
            {
                return -1;
            }
            return sfm.AddSpatialFieldPrimitive();
        }
    }
    public class ElementResultLine : ElementResult
    {
        /// <summary>
        /// Holds smoothed data per DisplayValue. GetDomainPoints and GetValues fall back to the raw
        /// data independently, so points and values can come from different sources if only one of
        /// them was set.
        /// </summary>
        private Dictionary<DisplayValue, FieldDomainPoints> _smoothedDomainPoints;
        private Dictionary<DisplayValue, FieldValues> _smoothedValues;
        public Curve Crv { get; }

        public ElementResultLine(Curve crv)
        {
            Crv = crv;
            _smoothedDomainPoints = new Dictionary<DisplayValue, FieldDomainPoints>();
            _smoothedValues = new Dictionary<DisplayValue, FieldValues>();
        }

        protected override int addPrimitive(SpatialFieldManager sfm)
        {
            if (Crv == null)
            {
                return -1;
            }
            return sfm.AddSpatialFieldPrimitive(Crv, Transform.Identity);
        }

        protected override FieldDomainPoints GetDomainPoints(DisplayValue dv)
        {
            if (_smoothedDomainPoints.TryGetValue(dv, out FieldDomainPoints dom))
            {
                return dom;
            }
            else
            {
                return base.GetDomainPoints(dv);
            }
        }
        protected override FieldValues GetValues(DisplayValue valueType)
        {
            FieldValues res = null;
            if (_smoothedValues.TryGetValue(valueType, out res))
            {
                return res;
            }
            else
            {
                _values.TryGetValue(valueType, out res);
                return res;
            }
        }

        /// <summary>
        /// As with SetValues, null is ignored and a second entry for the same DisplayValue throws.
        /// </summary>
        public void SetSmoothedDomainPoints(DisplayValue dv, FieldDomainPoints fdp)
        {
            if (fdp != null)
            {
                _smoothedDomainPoints.Add(dv, fdp);
            }
        }

        public void SetSmoothedValues(DisplayValue dv, FieldValues values)
        {
            if (values != null)
            {
                _smoothedValues.Add(dv, values);
            }
        }

        /// <summary>
        /// The three input lists are read in parallel up to xi.Count. The two outputs have equal
        /// length, with each group contributing either its raw points or eleven points per fitted
        /// segment.
        /// </summary>
        public static void SmootheBendingMoments(IList<double> xi, IList<double> valuesMoment, IList<double> valuesLateralForce, out List<double> smoothDomainPoints, out List<double> smoothValues)
        {
            // group in regions of boundaries (some kind of discontinuity) for the moment.
            // smoothe within these regions. return smooth xi values and smooth moment values. they have the same count.

            // get the range of the lateral force.
            double lateralForceMin = double.MaxValue;
            double lateralForceMax = double.MinValue;
            for (int i = 0; i < xi.Count; i++)
            {
                if (valuesLateralForce[i] < lateralForceMin)
                {
                    lateralForceMin = valuesLateralForce[i];
                }
                if (valuesLateralForce[i] > lateralForceMax)
                {
                    lateralForceMax = valuesLateralForce[i];
                }
            }

            List<double[]> xii = new List<double[]>();
            List<double[]> valuesMomentI = new List<double[]>();
            List<double> groupXi = new List<double>();
            List<double> groupMoment = new List<double>();
            // Example: with lateral forces ranging from -10 to 10, two results at the same xi with
            // forces 8 and -6 differ by 14 > 10, so a group closes after the first of them. The
            // short-circuit keeps xi[i + 1] from being read at the last index.
            for (int i = 0; i < xi.Count; i++)
            {
                groupXi.Add(xi[i]);
                groupMoment.Add(valuesMoment[i]);
                // close the group at the last result, or if the next result is at the same position and the lateral force jumps by more than half its range
                if (i == xi.Count - 1 || (xi[i].Equals(xi[i + 1]) && Math.Abs(valuesLateralForce[i] - valuesLateralForce[i + 1]) > 0.5 * (lateralForceMax - lateralForceMin)))
                {
                    xii.Add(groupXi.ToArray());
                    valuesMomentI.Add(groupMoment.ToArray());
                    groupXi.Clear();
                    groupMoment.Clear();
                }
            }
            List<double> smoothDomain = new List<double>();
            List<double> smoothValue = new List<double>();
            // Groups are smoothed separately and concatenated, so the moment jump between groups
            // is kept rather than blended.
            for (int i = 0; i < xii.Count; i++)
            {
                double[] smoothX, smoothY;
                SmootheWithBezierSpline(xii[i], valuesMomentI[i], out smoothX, out smoothY);
                smoothDomain.AddRange(smoothX);
                smoothValue.AddRange(smoothY);
            }
            smoothDomainPoints = smoothDomain;
            smoothValues = smoothValue;
        }

        /// <summary>
        /// Turns the points into (x, y, 0) vectors, builds one cubic Bezier segment between each
        /// pair of neighbours with different x, and samples every segment at t = 0, 0.1, ..., 1,
        /// with rounding landing t exactly on those steps.
        /// </summary>
        private static void SmootheWithBezierSpline(double[] x, double[] y, out double[] smoothX, out double[] smoothY)
        {
            int resolution = 10;
            // make this into XYZ
            XYZ[] knots = new XYZ[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                knots[i] = new XYZ(x[i], y[i], 0);
            }
            List<XYZ> lsXYZ = new List<XYZ>();
            // if only two knots, then just return the knots
            if (knots.Length < 3)
            {
                // Fewer than three points are returned unchanged.
                foreach (XYZ pt in knots)
                {
                    lsXYZ.Add(pt);
                }
            }
            else
            {
                List<XYZ> _knots = new List<XYZ>();
                List<XYZ> _knots2 = new List<XYZ>();
                // Neighbours with equal x (a vertical step) form no segment. _knots and _knots2
                // hold the start and end of each remaining segment at the same index.
                for (int i = 0; i < knots.Length - 1; i++)
                {
                    // only if they don't have the same x-value, we can add it.
                    if (!knots[i].X.Equals(knots[i + 1].X))
                    {
                        _knots.Add(knots[i]);
                        _knots2.Add(knots[i + 1]);
                    }
                }

                XYZ[] firstControlPoints = new XYZ[_knots.Count];
                XYZ[] secondControlPoints = new XYZ[_knots.Count];
                // The control point solver needs at least 2 segments; with fewer the knots are kept.
                if (_knots.Count < 2)
                {
                    lsXYZ.AddRange(knots);
                }
                else
                {
                    getControlPts(_knots.ToArray(), _knots2.ToArray(), out firstControlPoints, out secondControlPoints);
                    // Each segment yields 11 samples, and neighbouring segments both emit their
                    // shared point, so 3 segments give 33 points.
                    for (int i = 0; i < _knots.Count; i++)
                    {
                        for (int j = 0; j <= resolution; j++)
                        {
                            double t = Math.Round(((double)j / resolution), 8);
                            double X = getBezier(t, _knots[i].X, firstControlPoints[i].X, secondControlPoints[i].X, _knots2[i].X);
                            double Y = getBezier(t, _knots[i].Y, firstControlPoints[i].Y, secondControlPoints[i].Y, _knots2[i].Y);
                            lsXYZ.Add(new XYZ(X, Y, 0));
                        }
                    }
                }
            }
            smoothX = lsXYZ.Select(vec => vec.X).ToArray();
            smoothY = lsXYZ.Select(vec => vec.Y).ToArray();
        }
        /// <summary>
        /// Gives the cubic Bezier value at t in Bernstein form: t = 0 gives p0 and t = 1 gives p3.
        /// </summary>
        private static double getBezier(double t, double p0, double p1, double p2, double p3)
        {
            return Math.Pow(1 - t, 3) * p0 + 3 * Math.Pow(1 - t, 2) * t * p1 + 3 * (1 - t) * Math.Pow(t, 2) * p2 + Math.Pow(t, 3) * p3;
        }

        /// <summary>
        /// Computes control points so that the joined segments run smoothly. x and y are solved
        /// separately with GetFirstControlPoints, and the first control point of each following
        /// segment fixes the second control point of the one before. Needs at least two segments.
        /// </summary>
        private static void getControlPts(XYZ[] p0, XYZ[] p3, out XYZ[] ctrPts1, out XYZ[] ctrPts2)
        {
            int n = p0.Length;

            double[] rhs = new double[n];
            // When segment i - 1 ends where segment i starts, this right-hand side reduces to
            // 4·K[i] + 2·K[i+1], where K are the knots.
            for (int i = 1; i < n - 1; i++)
            {
                rhs[i] = 3 * p0[i].X + p0[i + 1].X + p3[i - 1].X + p3[i].X;
            }
            rhs[0] = p0[0].X + p0[1].X + p3[0].X;
            rhs[n - 1] = (6 * p0[n - 1].X + 2 * p3[n - 2].X + p3[n - 1].X) / 2;
            // Despite the variable names, the first solve gives the x coordinates and the second
            // the y coordinates of the first control points.
            var firstControlPoints = GetFirstControlPoints(rhs);

            for (int i = 1; i < n - 1; i++)
            {
                rhs[i] = 3 * p0[i].Y + p0[i + 1].Y + p3[i - 1].Y + p3[i].Y;
            }
            rhs[0] = p0[0].Y + p0[1].Y + p3[0].Y;
            rhs[n - 1] = (6 * p0[n - 1].Y + 2 * p3[n - 2].Y + p3[n - 1].Y) / 2;
            var secondControlPoints = GetFirstControlPoints(rhs);

            ctrPts1 = new XYZ[n];
            ctrPts2 = new XYZ[n];
            for (int i = 0; i < n; i++)
            {
                ctrPts1[i] = new XYZ(firstControlPoints[i], secondControlPoints[i], 0);
                if (i < n - 1)
                {
                    // At inner joins the second control point mirrors the next segment's first
                    // control point around the joint: the end of this segment plus the start of
                    // the next, minus that control point.
                    ctrPts2[i] = new XYZ(p3[i].X + p0[i + 1].X - firstControlPoints[i + 1], p3[i].Y + p0[i + 1].Y - secondControlPoints[i + 1], 0);
                }
                else
                {
                    // The last segment has no successor, so its second control point comes from
                    // its own first control point and the previous one.
                    ctrPts2[i] = new XYZ((firstControlPoints[i - 1] - p3[i - 1].X - 3 * p0[i].X + 4 * firstControlPoints[i]),
                         (secondControlPoints[i - 1] - p3[i - 1].Y - 3 * p0[i].Y + 4 * secondControlPoints[i]), 0);
                }
            }
        }
        /// <summary>
        /// Solves a tridiagonal system with 1 on both off-diagonals and 2, 4, ..., 4, 3.5 on the
        /// diagonal, using forward elimination and then back substitution; tmp keeps the
        /// elimination factors for the back pass.
        /// </summary>
        private static double[] GetFirstControlPoints(double[] rhs)
        {
            var n = rhs.Length;
            double[] x = new double[n]; // Solution vector.
            double[] tmp = new double[n]; // Temp workspace.

            var b = 2.0;
            x[0] = rhs[0] / b;
            for (var i = 1; i < n; i++) // Decomposition and forward substitution.
            {
                tmp[i] = 1 / b;
                b = (i < n - 1 ? 4.0 : 3.5) - tmp[i];
                x[i] = (rhs[i] - x[i - 1]) / b;
            }
            for (var i = 1; i < n; i++)
            {
                x[n - i - 1] -= tmp[n - i] * x[n - i]; // Backsubstitution.
            }
            return x;
        }
    }

    public class ElementResultArea : ElementResult
    {
        public Face Face { get; }

        public ElementResultArea(Face face)
        {
            Face = face;
        }

        /// <summary>
        /// A face without a Reference cannot carry a primitive, so -1 is returned.
        /// </summary>
        protected override int addPrimitive(SpatialFieldManager sfm)
        {
            if (Face.Reference == null)
            {
                return -1;
            }
            return sfm.AddSpatialFieldPrimitive(Face.Reference, SpatialFieldPrimitiveHideMode.Default);
        }
    }
}
