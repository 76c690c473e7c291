// Stand-in for the Revit API (Autodesk.Revit.DB.XYZ): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// An immutable three-component vector: every arithmetic method, operator and Normalize returns
    /// a new XYZ, the equality checks compare each coordinate within a tolerance, and the angle
    /// helpers work through the dot and cross products.
    /// </summary>
    public class XYZ
    {
        public XYZ()
        {
        }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double this[int idx] => idx == 0 ? X : idx == 1 ? Y : idx == 2 ? Z : throw new ArgumentOutOfRangeException(nameof(idx));

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);
        public XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

        public XYZ Normalize()
        {
            double length = GetLength();
            return length == 0.0 ? new XYZ(0, 0, 0) : new XYZ(X / length, Y / length, Z / length);
        }

        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;

        public XYZ CrossProduct(XYZ source) => new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);

        public double DistanceTo(XYZ source) => Subtract(source).GetLength();

        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1.0e-9);

        public bool IsAlmostEqualTo(XYZ source, double tolerance) => Math.Abs(X - source.X) <= tolerance && Math.Abs(Y - source.Y) <= tolerance && Math.Abs(Z - source.Z) <= tolerance;

        public bool IsZeroLength() => GetLength() < 1.0e-9;

        public static XYZ operator +(XYZ left, XYZ right) => left.Add(right);
        public static XYZ operator -(XYZ left, XYZ right) => left.Subtract(right);
        public static XYZ operator -(XYZ source) => source.Negate();
        public static XYZ operator *(XYZ left, double value) => left.Multiply(value);
        public static XYZ operator *(double value, XYZ right) => right.Multiply(value);
        public static XYZ operator /(XYZ left, double value) => left.Divide(value);

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000}, {2:0.000000000})", X, Y, Z);

        /// <summary>The angle (0..PI) between the two vectors.</summary>
        public double AngleTo(XYZ source)
        {
            double l = GetLength() * source.GetLength();
            if (l == 0.0)
                return 0.0;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, DotProduct(source) / l)));
        }

        /// <summary>The angle (0..2PI) from this vector to the other, counter-clockwise about the normal, both projected onto the plane.</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            XYZ n = normal.Normalize();
            XYZ a = this - n * DotProduct(n);
            XYZ b = right - n * right.DotProduct(n);
            double angle = Math.Atan2(a.CrossProduct(b).DotProduct(n), a.DotProduct(b));
            return angle < 0.0 ? angle + 2.0 * Math.PI : angle;
        }

        /// <summary>Coordinates within the modelling range (about 30 km from the origin).</summary>
        public static bool IsWithinLengthLimits(XYZ point) => Math.Abs(point.X) <= 100000 && Math.Abs(point.Y) <= 100000 && Math.Abs(point.Z) <= 100000;

    }
}
