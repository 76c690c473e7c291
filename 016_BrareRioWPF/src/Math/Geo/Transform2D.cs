/*
 * Represents 2D affine transforms as 3×3 matrices stored row by row in a nine-element array, where
 * entry (row, col) sits at index row*3+col and the translation lives in indices 2 and 5. Factory
 * methods start from the identity and overwrite only the entries they need. Points are mapped with
 * the translation, while vectors and lengths are mapped without it. Transforms compose with *,
 * where the right operand acts first, and == compares them entry by entry within Precision.DEps2.
 */
using System;
using System.Text;

namespace BrareRio.WPF.Math.Geo
{
    public class Transform2D
    {
        /// <summary>
        /// Starts as the identity, which every factory relies on because each one writes only the
        /// entries it changes.
        /// </summary>
        private double[] _m = new double[9] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
        public double M(int row, int col)
        {
            return _m[(row * 3) + col];
        }

        private void SetIdentity()
        {
            for (int i = 0; i < 9; ++i)
                _m[i] = 0;
            _m[0] = _m[4] = _m[8] = 1;
        }

        public static Transform2D Identity
        {
            // Built on first access and cached, so every later call returns the same shared
            // instance.
            get { return _identity ?? (_identity = new Transform2D()); }
        }

        public static Transform2D CreateTranslation(double dx, double dy)
        {
            Transform2D _T = new Geo.Transform2D();
            _T._m[2] = dx; _T._m[5] = dy;
            return _T;
        }
        public Vector2D Translation
        {
            get { return new Vector2D(_m[2], _m[5]); }
            set { _m[2] = value.X; _m[5] = value.Y; }
        }

        public static Transform2D CreateRotation(Angle angle)
        {
            Transform2D _T = new Geo.Transform2D();
            // Builds [cos -sin; sin cos]: with Cos 0 and Sin 1 the point (1, 0) goes to (0, 1).
            _T._m[0] = _T._m[4] = angle.Cos;
            _T._m[3] = angle.Sin;
            _T._m[1] = -_T._m[3];
            return _T;
        }

        public static Transform2D CreateScale(double scalefactor)
        {
            Transform2D _T = new Transform2D();

            _T._m[0] = scalefactor; _T._m[4] = scalefactor;

            return _T;

        }


        public static Transform2D CreateScaleAndFlipY(double scalefactor)
        {
            Transform2D _T = new Transform2D();

            // Negating the y scale mirrors across the x axis: factor 2 maps (1, 3) to (2, -6).
            _T._m[0] = scalefactor; _T._m[4] = -scalefactor;

            return _T;

        }

        /// /// TRANSFORM Point
        public Point2D Transformed(Point2D p)
        {
            // Multiplies the matrix by the column (x, y, 1), so indices 2 and 5 add the
            // translation; the bottom row is never read.
            return new Point2D(p.X * _m[0] + p.Y * _m[1] + _m[2], p.X * _m[3] + p.Y * _m[4] + _m[5]);
        }

        public void Transform(ref Point2D p)
        {
            double x = p.X * _m[0] + p.Y * _m[1] + _m[2];
            double y = p.X * _m[3] + p.Y * _m[4] + _m[5];
            p.X = x; p.Y = y;
        }

        ///TRANSFORM Vector

        public Vector2D Transformed(Vector2D v)
        {
            // Uses (x, y, 0), so translation is ignored and only the linear part acts on the
            // vector.
            return new Vector2D(v.X * _m[0] + v.Y * _m[1],
                                            v.X * _m[3] + v.Y * _m[4]);
        }

        public void Transform(ref Vector2D v)
        {
            double x = v.X * _m[0] + v.Y * _m[1];
            double y = v.X * _m[3] + v.Y * _m[4];
            v.X = x; v.Y = y;
        }

        /// <summary>
        /// TRANSFORM length
        /// </summary>
        public double Transform(double l)
        {
            // Maps the vector (l, 0) and returns its length, so only the first column matters:
            // after CreateScaleAndFlipY(2), l = 3 gives x = 6, y = 0 and a result of 6.
            double x = l * _m[0];
            double y = l * _m[3];
            return System.Math.Sqrt(x * x + y * y);
        }


        /// ////// Basics
        public static Transform2D operator +(Transform2D a, Transform2D b)
        {
            throw new NotSupportedException("Not supported!");
        }

        public static Transform2D operator -(Transform2D a, Transform2D b)
        {
            throw new NotSupportedException("Not supported!");
        }

        public static Transform2D operator /(Transform2D a, Transform2D b)
        {
            throw new NotSupportedException("Not supported!");
        }

        public static Transform2D operator *(Transform2D a, Transform2D b)
        {
            Transform2D res = new Transform2D();
            // Computes one entry of A·B: colA walks along the row of A in steps of 1, and colB
            // walks down the column of B in steps of 3.
            Func<Transform2D, int, Transform2D, int, double> Mmult = (A, row, B, col) =>
            {
                double sum = 0;
                int colA = row * 3, colB = col;
                for (int j = 0; j < 3; j++, colA++, colB += 3) sum += A._m[colA] * B._m[colB];
                return sum;
            };
            int i = 0;
            // Fills the result row by row; because points are multiplied on the right, b acts
            // first: CreateTranslation(1, 0) * CreateScale(2) sends (1, 1) to (3, 2).
            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 3; col++)
                    res._m[i++] = Mmult(a, row, b, col);
            return res;
        }

        public static bool operator ==(Transform2D a, Transform2D b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            // With exactly one side null the result is false; otherwise each entry must lie within
            // Precision.DEps2 of its counterpart.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Return true if the fields match:
            for (int i = 0; i < 9; i++)
                if (System.Math.Abs(a._m[i] - b._m[i]) > Precision.DEps2)
                    return false;

            return true;
        }

        public static bool operator !=(Transform2D a, Transform2D b)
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

            Transform2D v = obj as Transform2D;
            return this == v;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(128);
            string str0 = "({0:F3}  {1:F3}  {2:F3})";
            // Prints one line per row, with three decimals for each entry.
            sb.AppendFormat(str0, _m[0], _m[1], _m[2]).AppendLine();
            sb.AppendFormat(str0, _m[3], _m[4], _m[5]).AppendLine();
            sb.AppendFormat(str0, _m[6], _m[7], _m[8]).AppendLine();
            return sb.ToString();
        }
        private static Transform2D _identity = null;
    }
}
