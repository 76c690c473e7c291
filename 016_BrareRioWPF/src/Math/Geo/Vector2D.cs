/*
 * Holds a mutable 2D vector with public X and Y fields and the usual arithmetic. Multiplying or
 * dividing by a scalar works, but multiplying or dividing one vector by another throws
 * NotSupportedException. Equality is tolerant: two vectors match when their squared distance is at
 * most Precision.DEps2, and the hash combines Precision.CalculateHashCode of each coordinate.
 * Length changes, normalization and scaling treat vectors shorter than Precision.DEps as zero:
 * in-place versions leave them unchanged, while copying versions return (0, 0). Rotate, Rotated,
 * Orthogonal and RotationalDirection count a turn from x toward y as positive.
 */
using System;

namespace BrareRio.WPF.Math.Geo
{
    public struct Vector2D  
    {
        public enum SenseOfRotation
        {
            Clockwise,
            CounterClockwise
        }

        public double X;
        public double Y;

        public Vector2D(double x, double y)
        {
            X = x; Y = y;
        }

        /// <summary>
        /// Builds the vector from point (xA, yA) to (xB, yB), so going from (1, 2) to (4, 6) gives
        /// (3, 4).
        /// </summary>
        public Vector2D(double xA, double yA, double xB, double yB)
        {
            X = xB - xA; Y = yB - yA;
        }

        public Vector2D(Point2D a)
        {
            X = a.X; Y = a.Y;
        }

        public Vector2D(Point2D a, Point2D b)
        {
            X = (b.X - a.X); Y = (b.Y - a.Y);
        }

        public Vector2D(ref Vector2D p)
        {
            X = p.X; Y = p.Y;
        }

        public void Set(double x, double y) { X = x; Y = y; }

        public static Vector2D BasisX { get { return new Vector2D(1.0, 0.0); } }
        public static Vector2D BasisY { get { return new Vector2D(0.0, 1.0); } }



        ///Kartesische Operatoren

        public static Vector2D operator +(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2D operator -(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X - b.X, a.Y - b.Y);
        }


        public static Vector2D operator *(Vector2D a, Vector2D b)
        {
            throw new NotSupportedException();
        }

        public static Vector2D operator *(Vector2D a, double b)
        {
            return new Vector2D(a.X * b, a.Y * b);
        }


        public static Vector2D operator /(Vector2D a, Vector2D b)
        {
            throw new NotSupportedException();
        }
        public static Vector2D operator /(Vector2D a, double b)
        {
            // A divisor whose magnitude is below Precision.DEps throws instead of producing huge
            // or infinite components.
            if (System.Math.Abs(b) < Precision.DEps) throw new ArgumentOutOfRangeException("Division by Zero");
            return new Vector2D(a.X / b, a.Y / b);
        }


        public static Vector2D operator +(Vector2D a)
        {
            return a;
        }

        public static Vector2D operator -(Vector2D a)
        {
            return new Vector2D(-a.X, -a.Y);
        }

        public static bool operator ==(Vector2D a, Vector2D b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Compares the squared distance with Precision.DEps2, which avoids a square root.
            double diff = ((b.X - a.X) * (b.X - a.X)) + ((b.Y - a.Y) * (b.Y - a.Y));

            if (diff > Precision.DEps2)
            {
                return false;
            }

            return true;
        }


        public static bool operator !=(Vector2D a, Vector2D b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // If parameter is null or types don't match return false
            if ((obj == null) || !GetType().Equals(obj.GetType()))
            {
                return false;
            }


            Vector2D? v = obj as Vector2D?;
            // Applies the same tolerance test as ==, written out on the unboxed value.
            return v.HasValue &&
                     (((v.Value.X - X) * (v.Value.X - X)) + ((v.Value.Y - Y) * (v.Value.Y - Y)) <= Precision.DEps2);
        }

        public override int GetHashCode()
        {
            int hash = 11;
            // Combines the two coordinate hashes by multiplying by 23 and adding, starting from
            // 11.
            hash = hash * 23 + Precision.CalculateHashCode(X);
            hash = hash * 23 + Precision.CalculateHashCode(Y);
            return (hash);
        }

        public double Length
        {
            get { return System.Math.Sqrt(Length2); }
            // Rescales along the current direction: setting 10 on (3, 4) gives (6, 8). A vector
            // shorter than Precision.DEps keeps its value because it has no direction to stretch.
            set
            {
                double oldLength = System.Math.Sqrt(Length2);

                if (oldLength > Precision.DEps)
                {
                    X = (X / oldLength) * value;
                    Y = (Y / oldLength) * value;
                }
            }
        }
        public double Length2
        {
            get { return X * X + Y * Y; }
        }

        /// <summary>
        /// Normalizes me
        /// </summary>
        public void Normalize()
        {
            double length = Length;

            if (length > Precision.DEps)
            {
                X /= length;
                Y /= length;
            }
        }


        /// <summary>
        /// Normalizes a copy of me and returns it
        /// </summary>
        public Vector2D Normalized()
        {
            double length = Length;

            if (length > Precision.DEps)
            {
                return new Vector2D(X / length, Y / length);
            }
            // Near-zero input yields the zero vector instead of dividing by a tiny length.
            return new Vector2D(0.0, 0.0);
        }

        public void Reverse()
        {
            X = -X; Y = -Y;
        }
        public Vector2D Reversed()
        {
            return new Vector2D(-X, -Y);
        }

        /// <summary>
        /// Follows the same rule as the Length setter: a negative length flips the direction, and a
        /// near-zero vector stays unchanged.
        /// </summary>
        public void Scale(double length)
        {
            double oldLength = Length;

            if (oldLength > Precision.DEps)
            {
                X = (X / oldLength) * length;
                Y = (Y / oldLength) * length;
            }
        }

        public Vector2D Scaled(double length)
        {
            double oldLength = Length;

            // Returns (0, 0) when either the target length or the current length is within
            // Precision.DEps of zero. A negative target flips the direction: (3, 4) scaled to -10
            // gives (-6, -8).
            if (System.Math.Abs(length) > Precision.DEps && oldLength > Precision.DEps)
            {
                return new Vector2D(X / oldLength * length, Y / oldLength * length);
            }

            return new Vector2D(0.0, 0.0);
        }




        /// <summary>
        /// Swaps the coordinates and negates the new X: (1, 0) becomes (0, 1), and (3, 4) becomes
        /// (-4, 3).
        /// </summary>
        public Vector2D Orthogonal()
        {
            // return a vector that is orthogonal to me, and has the same length.
            return new Vector2D(-Y, X);
        }

        public Angle Angle
        {
            get
            {
                double length = Length;

                Angle a = new Angle(0.0);
                if (length > Precision.DEps)
                {
                    // Only the sine Y/length is set, and the sine alone cannot tell the left
                    // half-plane from the right; a zero vector keeps the angle 0.
                    a.Sin = Y / length;
                }
                if (X < 0.0)
                {
                    // When X is negative, the angle is replaced by Angle_PI minus it, which puts a
                    // vector pointing left on the far side of the y axis.
                    a = Geo.Angle.Angle_PI - a;
                }

                return a;
            }
        }

        public void Rotate(Angle angle)
        {
            double cosA = angle.Cos;
            double sinA = angle.Sin;
            // Both new coordinates are computed before either field is written; with Cos 0 and Sin
            // 1, (1, 0) becomes (0, 1).
            double x = cosA * X - sinA * Y;
            double y = sinA * X + cosA * Y;
            X = x; Y = y;
        }

        public Vector2D Rotated(Angle angle)
        {
            double cosA = angle.Cos;
            double sinA = angle.Sin;
            double x = cosA * X - sinA * Y;
            double y = sinA * X + cosA * Y;

            return new Vector2D(x, y);
        }


        public double DotProduct(Vector2D b)
        {
            return X * b.X + Y * b.Y;
        }

        /// <summary>
        /// Uses the z component of the 2D cross product: from (1, 0) to (0, 1) gives 1 and
        /// CounterClockwise, while to (0, -1) gives -1 and Clockwise. Parallel or zero vectors give
        /// 0 and fall to CounterClockwise.
        /// </summary>
        public SenseOfRotation RotationalDirection(Vector2D b)
        {
            // CW or CCW
            return (X * b.Y - Y * b.X < 0)
              ? SenseOfRotation.Clockwise
              : SenseOfRotation.CounterClockwise;
        }

        public override string ToString()
        {
            return String.Format("({0:F3}, {1:F3})", X, Y);
        }












    }
}
