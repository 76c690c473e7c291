// Stand-in for the Revit API (Autodesk.Revit.DB.Ellipse): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Raw parameters are angles: Center + XDirection·RadiusX·cos t + YDirection·RadiusY·sin t.</summary>
  public class Ellipse : Curve
  {
    private Ellipse(XYZ center, double radiusX, double radiusY, XYZ xDirection, XYZ yDirection, double start, double end)
    {
      Center = center; RadiusX = radiusX; RadiusY = radiusY; XDirection = xDirection; YDirection = yDirection;
      _start = start; _end = end;
    }

    public static Curve CreateCurve(XYZ center, double xRadius, double yRadius, XYZ xAxis, XYZ yAxis, double startParameter, double endParameter)
      => new Ellipse(center, xRadius, yRadius, xAxis.Normalize(), yAxis.Normalize(), startParameter, endParameter);

    public XYZ Center { get; }
    public double RadiusX { get; }
    public double RadiusY { get; }
    public XYZ XDirection { get; }
    public XYZ YDirection { get; }
    public XYZ Normal => XDirection.CrossProduct(YDirection);
    public override bool IsCyclic => true;
    public override double Period => 2.0 * Math.PI;

    protected override XYZ pointAt(double t) => Center + XDirection * (RadiusX * Math.Cos(t)) + YDirection * (RadiusY * Math.Sin(t));
    protected override int segmentCount() => Math.Max(2, (int)Math.Ceiling(Math.Abs(_end - _start) / (Math.PI / 24.0)));

    /// <summary>
    /// Length here is approximated from a tessellation (a full turn of 2π gives 48 segments of
    /// π/24), whereas Revit computes the exact length of the ellipse.
    /// </summary>
    public override double Length => tessellatedLength();

    public override Curve CreateReversed() => new Ellipse(Center, RadiusX, RadiusY, XDirection, YDirection.Negate(), -_end, -_start);

    public override Curve CreateTransformed(Transform transform) =>
      new Ellipse(transform.OfPoint(Center), RadiusX * transform.Scale, RadiusY * transform.Scale, transform.OfVector(XDirection).Normalize(), transform.OfVector(YDirection).Normalize(), _start, _end);
  }
}
