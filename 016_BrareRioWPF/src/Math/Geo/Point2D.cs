/*
 * Holds a mutable 2D point whose equality is tolerant: == accepts two points whose squared
 * distance is at most Precision.DEps2, and Equals defers to it.
 */
using System;

namespace BrareRio.WPF.Math.Geo
{
    /// <summary>
    /// A point in the plane. Like Vector2D, a value type with public fields; == compares within
    /// Precision.DEps2 on the squared distance.
    /// </summary>
    public struct Point2D
    {
        public double X;
        public double Y;

        public Point2D(double x, double y)
        {
            X = x; Y = y;
        }

        public Point2D(Point2D p)
        {
            X = p.X; Y = p.Y;
        }

        /// <summary>
        /// Set changes only this copy, because Point2D is a value type.
        /// </summary>
        public void Set(double x, double y) { X = x; Y = y; }

        public static bool operator ==(Point2D a, Point2D b)
        {
            // The squared distance is compared directly, so no square root is taken.
            return ((b.X - a.X) * (b.X - a.X)) + ((b.Y - a.Y) * (b.Y - a.Y)) <= Precision.DEps2;
        }

        public static bool operator !=(Point2D a, Point2D b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Point2D p && this == p;
        }

        public override int GetHashCode()
        {
            int hash = 11;
            // Equal points share a hash only if Precision.CalculateHashCode maps values within the
            // tolerance to the same code.
            hash = hash * 23 + Precision.CalculateHashCode(X);
            hash = hash * 23 + Precision.CalculateHashCode(Y);
            return (hash);
        }

        public override string ToString()
        {
            return String.Format("({0:F3}, {1:F3})", X, Y);
        }
    }
}
