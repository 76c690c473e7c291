// Stand-in for the Revit API (Autodesk.Revit.DB.HermiteSpline): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// A cubic Hermite spline through control points; inner tangents are central differences,
  /// end tangents given or one-sided. Raw parameters run from 0 to the number of segments.
  /// </summary>
  public class HermiteSpline : Curve
  {
    private readonly List<XYZ> m_points;
    private readonly List<XYZ> m_tangents;

    private HermiteSpline(IList<XYZ> points, bool periodic, HermiteSplineTangents tangents)
    {
      if (points == null || points.Count < 2)
        throw new Autodesk.Revit.Exceptions.ArgumentException("A Hermite spline needs at least two points.");
      m_points = points.ToList();
      if (periodic)
        m_points.Add(points[0]);
      IsPeriodic = periodic;
      int n = m_points.Count;
      m_tangents = new List<XYZ>();
      for (int i = 0; i < n; i++)
      {
        XYZ prev = i > 0 ? m_points[i - 1] : (periodic ? m_points[n - 2] : m_points[0]);
        XYZ next = i < n - 1 ? m_points[i + 1] : (periodic ? m_points[1] : m_points[n - 1]);
        double span = (i > 0 || periodic) && (i < n - 1 || periodic) ? 2.0 : 1.0;
        m_tangents.Add((next - prev) / span);
      }
      if (tangents?.StartTangent != null)
        m_tangents[0] = tangents.StartTangent;
      if (tangents?.EndTangent != null)
        m_tangents[n - 1] = tangents.EndTangent;
      _start = 0.0;
      _end = n - 1;
    }

    public static HermiteSpline Create(IList<XYZ> controlPoints, bool periodic) => new HermiteSpline(controlPoints, periodic, null);
    public static HermiteSpline Create(IList<XYZ> controlPoints, bool periodic, HermiteSplineTangents tangents) => new HermiteSpline(controlPoints, periodic, tangents);

    public bool IsPeriodic { get; }
    public IList<XYZ> ControlPoints => IsPeriodic ? m_points.Take(m_points.Count - 1).ToList() : m_points.ToList();
    public IList<XYZ> Tangents => m_tangents.ToList();
    public IList<double> Parameters => Enumerable.Range(0, m_points.Count).Select(i => (double)i).ToList();

    protected override XYZ pointAt(double rawParameter)
    {
      int i = Math.Max(0, Math.Min(m_points.Count - 2, (int)Math.Floor(rawParameter)));
      double t = rawParameter - i;
      double t2 = t * t, t3 = t2 * t;
      return m_points[i] * (2 * t3 - 3 * t2 + 1) + m_tangents[i] * (t3 - 2 * t2 + t)
        + m_points[i + 1] * (-2 * t3 + 3 * t2) + m_tangents[i + 1] * (t3 - t2);
    }

    protected override int segmentCount() => (m_points.Count - 1) * 8;

    public override double Length => tessellatedLength();

    public override Curve CreateReversed()
    {
      var points = m_points.AsEnumerable().Reverse().ToList();
      if (IsPeriodic)
        points.RemoveAt(points.Count - 1);
      return new HermiteSpline(points, IsPeriodic, new HermiteSplineTangents { StartTangent = m_tangents.Last().Negate(), EndTangent = m_tangents.First().Negate() });
    }

    public override Curve CreateTransformed(Transform transform)
    {
      var points = (IsPeriodic ? m_points.Take(m_points.Count - 1) : m_points).Select(transform.OfPoint).ToList();
      return new HermiteSpline(points, IsPeriodic, new HermiteSplineTangents { StartTangent = transform.OfVector(m_tangents.First()), EndTangent = transform.OfVector(m_tangents.Last()) });
    }
  }
}
