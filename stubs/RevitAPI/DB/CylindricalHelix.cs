// Stand-in for the Revit API (Autodesk.Revit.DB.CylindricalHelix): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A helix about BasePoint along ZVector; raw parameters are angles.</summary>
  public class CylindricalHelix : Curve
  {
    private CylindricalHelix(XYZ basePoint, double radius, XYZ xVector, XYZ zVector, double pitch, double startAngle, double endAngle)
    {
      BasePoint = basePoint; Radius = radius; XVector = xVector; ZVector = zVector; Pitch = pitch;
      _start = startAngle; _end = endAngle;
    }

    public static CylindricalHelix Create(XYZ basePoint, double radius, XYZ xVector, XYZ zVector, double pitch, double startAngle, double endAngle)
      => new CylindricalHelix(basePoint, radius, xVector.Normalize(), zVector.Normalize(), pitch, startAngle, endAngle);

    public XYZ BasePoint { get; }
    public double Radius { get; }
    public XYZ XVector { get; }
    public XYZ ZVector { get; }
    public XYZ YVector => ZVector.CrossProduct(XVector);
    public double Pitch { get; }
    public double Height => Pitch * Math.Abs(_end - _start) / (2.0 * Math.PI);

    protected override XYZ pointAt(double t) => BasePoint + XVector * (Radius * Math.Cos(t)) + YVector * (Radius * Math.Sin(t)) + ZVector * (Pitch * t / (2.0 * Math.PI));
    /// <summary>
    /// One chord per 7.5 degrees of angle, at least two; one full turn of 2π gives 48 chords. Revit
    /// tessellates to a display tolerance instead.
    /// </summary>
    protected override int segmentCount() => Math.Max(2, (int)Math.Ceiling(Math.Abs(_end - _start) / (Math.PI / 24.0)));
    public override double Length => Math.Abs(_end - _start) * Math.Sqrt(Radius * Radius + Math.Pow(Pitch / (2.0 * Math.PI), 2));
    public override Curve CreateReversed() => new CylindricalHelix(BasePoint, Radius, XVector, ZVector.Negate(), -Pitch, -_end, -_start) { };

    public override Curve CreateTransformed(Transform transform) =>
      new CylindricalHelix(transform.OfPoint(BasePoint), Radius * transform.Scale, transform.OfVector(XVector).Normalize(), transform.OfVector(ZVector).Normalize(), Pitch * transform.Scale, _start, _end);
  }
}
