/*
 * Holds a mutable 3D point whose equality is tolerant: == accepts two points whose squared
 * distance over X, Y and Z is at most Precision.DEps2.
 */
using System;

namespace BrareRio.WPF.Math.Geo
{
    /// <summary>
    /// A point in space; == compares within Precision.DEps2 on the squared distance.
    /// </summary>
    public struct Point3D
    {
        public double X;
        public double Y;
        public double Z;

        public Point3D(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        public static bool operator ==(Point3D a, Point3D b)
        {
            // Each axis difference is squared and summed, with no square root taken. For example,
            // (0,0,0) against (a,0,0) is equal only when a*a <= DEps2.
            return ((b.X - a.X) * (b.X - a.X)) + ((b.Y - a.Y) * (b.Y - a.Y)) + ((b.Z - a.Z) * (b.Z - a.Z)) <= Precision.DEps2;
        }

        public static bool operator !=(Point3D a, Point3D b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Point3D p && this == p;
        }

        public override int GetHashCode()
        {
            // The hash is combined from the three per-coordinate codes in the same way as in
            // Point2D.
            int hash = 11;
            hash = hash * 23 + Precision.CalculateHashCode(X);
            hash = hash * 23 + Precision.CalculateHashCode(Y);
            hash = hash * 23 + Precision.CalculateHashCode(Z);
            return (hash);
        }

        public override string ToString()
        {
            // The output is rounded to three decimals for display only, while == compares the
            // unrounded values.
            return String.Format("({0:F3}, {1:F3}, {2:F3})", X, Y, Z);
        }
    }
}
