// Stand-in for the Revit API (Autodesk.Revit.DB.NurbSpline): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A rational B-spline: degree, knots, control points and weights (de Boor evaluation).</summary>
  public class NurbSpline : Curve
  {
    private readonly List<XYZ> m_controlPoints;
    private readonly List<double> m_weights;
    private readonly List<double> m_knots;

    private NurbSpline(int degree, IList<double> knots, IList<XYZ> controlPoints, IList<double> weights)
    {
      if (controlPoints == null || controlPoints.Count < degree + 1 || knots.Count != controlPoints.Count + degree + 1)
        throw new Autodesk.Revit.Exceptions.ArgumentException("The knots do not fit the control points and degree.");
      Degree = degree;
      m_knots = knots.ToList();
      m_controlPoints = controlPoints.ToList();
      m_weights = weights?.ToList() ?? Enumerable.Repeat(1.0, controlPoints.Count).ToList();
      _start = m_knots[degree];
      _end = m_knots[m_controlPoints.Count];
    }

    public static Curve CreateCurve(int degree, IList<double> knots, IList<XYZ> controlPoints, IList<double> weights) => new NurbSpline(degree, knots, controlPoints, weights);
    public static Curve CreateCurve(int degree, IList<double> knots, IList<XYZ> controlPoints) => new NurbSpline(degree, knots, controlPoints, null);

    /// <summary>A clamped spline of degree up to 3 over the control points, with uniform inner knots.</summary>
    public static Curve CreateCurve(IList<XYZ> controlPoints, IList<double> weights)
    {
      int degree = Math.Min(3, controlPoints.Count - 1);
      int inner = controlPoints.Count - degree - 1;
      var knots = new List<double>();
      knots.AddRange(Enumerable.Repeat(0.0, degree + 1));
      for (int i = 1; i <= inner; i++)
        knots.Add((double)i / (inner + 1));
      knots.AddRange(Enumerable.Repeat(1.0, degree + 1));
      return new NurbSpline(degree, knots, controlPoints, weights);
    }

    public int Degree { get; }
    public IList<XYZ> CtrlPoints => m_controlPoints.ToList();
    public DoubleArray Knots { get { var a = new DoubleArray(); m_knots.ForEach(a.Append); return a; } }
    public DoubleArray Weights { get { var a = new DoubleArray(); m_weights.ForEach(a.Append); return a; } }

    protected override XYZ pointAt(double u)
    {
      int p = Degree;
      int k = p;
      while (k < m_controlPoints.Count - 1 && u >= m_knots[k + 1])
        k++;
      var d = new double[p + 1][];
      for (int j = 0; j <= p; j++)
      {
        XYZ c = m_controlPoints[k - p + j];
        double w = m_weights[k - p + j];
        d[j] = new[] { c.X * w, c.Y * w, c.Z * w, w };
      }
      for (int r = 1; r <= p; r++)
        for (int j = p; j >= r; j--)
        {
          int i = k - p + j;
          double denom = m_knots[i + p - r + 1] - m_knots[i];
          double a = denom == 0.0 ? 0.0 : (u - m_knots[i]) / denom;
          for (int c = 0; c < 4; c++)
            d[j][c] = (1 - a) * d[j - 1][c] + a * d[j][c];
        }
      double[] h = d[p];
      return new XYZ(h[0] / h[3], h[1] / h[3], h[2] / h[3]);
    }

    protected override int segmentCount() => m_controlPoints.Count * 8;

    public override double Length => tessellatedLength();

    public override Curve CreateReversed()
    {
      double a = m_knots.First(), b = m_knots.Last();
      var knots = m_knots.AsEnumerable().Reverse().Select(t => a + b - t).ToList();
      return new NurbSpline(Degree, knots, m_controlPoints.AsEnumerable().Reverse().ToList(), m_weights.AsEnumerable().Reverse().ToList());
    }

    public override Curve CreateTransformed(Transform transform) => new NurbSpline(Degree, m_knots, m_controlPoints.Select(transform.OfPoint).ToList(), m_weights);
  }
}
