/*
 * Holds a 3D vector whose coordinates are read through properties and changed only by Set and the
 * in-place methods. Arithmetic matches the 2D vector, except that * between two vectors is the
 * cross product. Dividing one vector by another throws NotSupportedException, and a scalar divisor
 * below Precision.DEps throws ArgumentOutOfRangeException. Equality accepts a squared distance up
 * to Precision.DEps2. Lengths below Precision.DEps count as zero when normalizing and scaling, and
 * CalcAngle combines Normalized and DotProduct to get the angle between two vectors.
 */
using System;

namespace BrareRio.WPF.Math.Geo
{
    public struct Vector3D
    {
      
        private double _x;
        private double _y;
        private double _z;

        public double X { get { return _x; } }
        public double Y { get { return _y; } }
        public double Z { get { return _z; } }

        public Vector3D(double x, double y, double z)
        {
            _x = x; _y = y; _z = z;
        }

        /// <summary>
        /// Points from a to b.
        /// </summary>
        public Vector3D(Point3D a, Point3D b)
        {
            _x = (b.X - a.X); _y = (b.Y - a.Y); _z = (b.Z - a.Z);
        }
        /// <summary>
        /// Treats the 2D points as lying at z = 0.
        /// </summary>
        public Vector3D(Point2D a, Point2D b)
        {
            _x = (b.X - a.X); _y = (b.Y - a.Y); _z = 0.0;
        }
        public Vector3D(ref Vector3D p)
        {
            _x = p._x;
            _y = p._y;
            _z = p._z;
        }

        public Vector3D(ref Vector2D p)
        {
            _x = p.X;
            _y = p.Y;
            _z = 0.0;
        }

        public void Set(double x, double y, double z) { _x = x; _y = y; _z = z; }

        public static Vector3D BasisX { get { return new Vector3D(1.0, 0.0, 0.0); } }
        public static Vector3D BasisY { get { return new Vector3D(0.0, 1.0, 0.0); } }
        public static Vector3D BasisZ { get { return new Vector3D(0.0, 0.0, 1.0); } }


        public static Vector3D operator +(Vector3D a, Vector3D b)
        {
            return new Vector3D(a._x + b._x, a._y + b._y, a._z + b._z);
        }

        public static Vector3D operator -(Vector3D a, Vector3D b)
        {
            return new Vector3D(a._x - b._x, a._y - b._y, a._z - b._z);
        }


        /// <summary>
        /// Delegates to CrossProduct, so BasisX * BasisY gives (0, 0, 1).
        /// </summary>
        public static Vector3D operator *(Vector3D a, Vector3D b)//CrosProduct
        {
            return a.CrossProduct(b);
        }
        public static Vector3D operator *(Vector3D a, double b)
        {
            return new Vector3D(a._x * b, a._y * b, a._z * b);
        }


        public static Vector3D operator /(Vector3D a, Vector3D b)
        {
            throw new NotSupportedException("Use struct Vector!");
        }

        public static Vector3D operator /(Vector3D a, double b)
        {
            if (System.Math.Abs(b) < Precision.DEps) throw new ArgumentOutOfRangeException("Division by Zero");
            return new Vector3D(a._x / b, a._y / b, a._z / b);
        }


        public static bool operator ==(Vector3D a, Vector3D b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Uses the squared distance to avoid a square root, with Precision.DEps2 as the
            // tolerance.
            double diff = ((b._x - a._x) * (b._x - a._x)) + ((b._y - a._y) * (b._y - a._y))
                                + ((b._z - a._z) * (b._z - a._z));

            if (diff > Precision.DEps2)
            {
                return false;
            }

            return true;
        }


        public static bool operator !=(Vector3D a, Vector3D b)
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


            Vector3D? v = obj as Vector3D?;
            return v.HasValue &&
                     (((v.Value._x - _x) * (v.Value._x - _x)) + ((v.Value._y - _y) * (v.Value._y - _y))
                                    + ((v.Value._z - _z) * (v.Value._z - _z)) <= Precision.DEps2);
        }
        public double Length
        {
            get { return System.Math.Sqrt(Length2); }
            // Keeps the direction and sets the magnitude: setting 6 on (1, 2, 2), whose length is
            // 3, gives (2, 4, 4). Vectors shorter than Precision.DEps are left unchanged.
            set
            {
                double oldLength = System.Math.Sqrt(Length2);

                if (oldLength > Precision.DEps)
                {
                    _x = (_x / oldLength) * value;
                    _y = (_y / oldLength) * value;
                    _z = (_z / oldLength) * value;
                }
            }
        }
        public double Length2
        {
            get { return _x * _x + _y * _y + _z * _z; }
        }

        /// <summary>
        /// Normalizes me
        /// </summary>
        public void Normalize()
        {
            double length = Length;

            if (length > Precision.DEps)
            {
                _x /= length;
                _y /= length;
                _z /= length;
            }
        }


        /// <summary>
        /// Normalizes a copy of me and returns it
        /// </summary>
        /// <returns>The normalized vector</returns>
        public Vector3D Normalized()
        {
            double length = Length;

            if (length > Precision.DEps)
            {
                return new Vector3D(_x / length, _y / length, _z / length);
            }

            // Near-zero input returns the zero vector instead of dividing by a tiny length.
            return new Vector3D(0.0, 0.0, 0.0);
        }

        public void Reverse()
        {
            _x = -_x; _y = -_y; _z = -_z;
        }
        public Vector3D Reversed()
        {
            return new Vector3D(-_x, -_y, -_z);
        }

        public void Scale(double length)
        {
            double oldLength = Length;

            // A negative length reverses the vector, and a near-zero vector keeps its value.
            if (oldLength > Precision.DEps)
            {
                _x = (_x / oldLength) * length;
                _y = (_y / oldLength) * length;
                _z = (_z / oldLength) * length;
            }
        }

        public Vector3D Scaled(double length)
        {
            double oldLength = Length;

            // Any target length not above Precision.DEps, negative ones included, gives the zero
            // vector, and so does a near-zero source.
            if (length > Precision.DEps && oldLength > Precision.DEps)
            {
                return new Vector3D(_x / oldLength * length, _y / oldLength * length, _z / oldLength * length);
            }

            return new Vector3D(0.0, 0.0, 0.0);
        }



        public double DotProduct(Vector3D b)
        {
            return _x * b._x + _y * b._y + _z * b._z;
        }

        public Vector3D CrossProduct(Vector3D b)
        {
            // The components are y·z′ − z·y′, z·x′ − x·z′ and x·y′ − y·x′, which gives a vector
            // perpendicular to both inputs.
            return new Vector3D(_y * b._z - _z * b._y, _z * b._x - _x * b._z, _x * b._y - _y * b._x);
        }

        public Angle CalcAngle(Vector3D b)
        {
            Vector3D v1 = this.Normalized();
            Vector3D v2 = b.Normalized();
            // The cosine comes from the dot product of the unit vectors: (1, 0, 0) and (1, 1, 0)
            // give about 0.707. If either input is near zero, Normalized returns zero and the
            // cosine is 0.
            Angle a = new Angle()
            {
                Cos = v1.DotProduct(v2),
            };
            return a;
        }

        public override string ToString()
        {
            // Prints each coordinate with three decimals, separated by spaces.
            return String.Format("({0:F3} {1:F3} {2:F3})", _x, _y, _z);
        }




    }
}
