// Stand-in for the Revit API (Autodesk.Revit.DB.UV): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
  /// <summary>A 2D point or vector (surface parameters).</summary>
  public class UV
  {
    public UV() { }
    public UV(double u, double v) { U = u; V = v; }

    public double U { get; }
    public double V { get; }
    /// <summary>
    /// An index other than 0 or 1 throws System.ArgumentOutOfRangeException in this stub, while
    /// Revit throws its own Autodesk.Revit.Exceptions.ArgumentOutOfRangeException.
    /// </summary>
    public double this[int idx] => idx == 0 ? U : idx == 1 ? V : throw new ArgumentOutOfRangeException(nameof(idx));

    public static UV Zero => new UV(0, 0);

    public UV Add(UV source) => new UV(U + source.U, V + source.V);
    public UV Subtract(UV source) => new UV(U - source.U, V - source.V);
    public UV Multiply(double value) => new UV(U * value, V * value);
    public UV Divide(double value) => new UV(U / value, V / value);
    public UV Negate() => new UV(-U, -V);
    public double GetLength() => Math.Sqrt(U * U + V * V);
    public UV Normalize() { double l = GetLength(); return l == 0.0 ? new UV(0, 0) : new UV(U / l, V / l); }
    public double DotProduct(UV source) => U * source.U + V * source.V;
    public double CrossProduct(UV source) => U * source.V - V * source.U;
    public double DistanceTo(UV source) => Subtract(source).GetLength();
    public bool IsAlmostEqualTo(UV source) => IsAlmostEqualTo(source, 1.0e-9);
    public bool IsAlmostEqualTo(UV source, double tolerance) => Math.Abs(U - source.U) <= tolerance && Math.Abs(V - source.V) <= tolerance;
    public bool IsZeroLength() => GetLength() < 1.0e-9;
    public double AngleTo(UV source) { double a = Math.Atan2(CrossProduct(source), DotProduct(source)); return a < 0 ? a + 2 * Math.PI : a; }

    public static UV operator +(UV left, UV right) => left.Add(right);
    public static UV operator -(UV left, UV right) => left.Subtract(right);
    public static UV operator -(UV source) => source.Negate();
    public static UV operator *(UV left, double value) => left.Multiply(value);
    public static UV operator *(double value, UV right) => right.Multiply(value);
    public static UV operator /(UV left, double value) => left.Divide(value);

    public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000})", U, V);
  }
}
