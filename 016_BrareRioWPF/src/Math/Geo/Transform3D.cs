/*
 * Represents 3D affine transforms as 4×4 matrices stored row by row in a sixteen-element array,
 * with entry (row, col) at index row*4+col. The 3×3 rotation block sits at indices 0–2, 4–6 and
 * 8–10, and the translation at 3, 7 and 11. Factories begin from the identity and fill only the
 * rotation block or the translation. The frame-to-frame rotation is built by composing two basis
 * matrices and then fixing a chosen point. OfPoint applies a transform to points, * composes with
 * the right operand acting first, and equality is tested entry by entry within Precision.DEps2.
 */
using System;
using System.Text;

namespace BrareRio.WPF.Math.Geo
{
    public class Transform3D
    {
        /// <summary>
        /// Because of the identity start, factories that write only the rotation block get zero
        /// translation and a bottom row of 0 0 0 1.
        /// </summary>
        private double[] _m = new double[16] { 1, 0, 0, 0,
                                               0, 1, 0, 0,
                                               0, 0, 1, 0,
                                               0, 0, 0, 1 };
        public double M(int row, int col)
        {
            return _m[(row * 4) + col];
        }

        private void SetIdentity()
        {
            for (int i = 0; i < 15; ++i)
                _m[i] = 0;
            _m[0] = _m[5] = _m[10] = _m[15] = 1;
        }
        public static Transform3D Identity
        {
            get { return _identity ?? (_identity = new Transform3D()); }
        }

        public static Transform3D CreateTranslation(double dx, double dy, double dz)
        {
            Transform3D _T = new Geo.Transform3D();
            _T._m[3] = dx; _T._m[7] = dy; _T._m[11] = dz;
            return _T;
        }

        public Vector3D Translation
        {
            get { return new Vector3D(_m[3], _m[7], _m[11]); }
            set { _m[3] = value.X; _m[7] = value.Y; _m[11] = value.Z; }
        }

        /// <summary>
        /// Copies the nine arguments row by row into the upper-left 3×3 block, so m01, m02 and m03
        /// become the first row; the translation stays zero.
        /// </summary>
        public static Transform3D CreateRotation(double m01, double m02, double m03,
                                                        double m11, double m12, double m13,
                                                        double m21, double m22, double m23)
        {
            Transform3D _T = new Geo.Transform3D();
            _T._m[0] = m01; _T._m[1] = m02; _T._m[2] = m03;
            _T._m[4] = m11; _T._m[5] = m12; _T._m[6] = m13;
            _T._m[8] = m21; _T._m[9] = m22; _T._m[10] = m23;
            return _T;
        }

        /// <summary>
        /// Copies the 3×3 block out to a Matrix3Q and back through its M(row, col); the setter
        /// leaves the translation and the bottom row as they are.
        /// </summary>
        public Matrix3Q Rotation
        {
            get
            {
                Matrix3Q q = new Matrix3Q(_m[0], _m[1], _m[2],
                                                  _m[4], _m[5], _m[6],
                                                  _m[8], _m[9], _m[10]);
                return q;
            }
            set
            {
                _m[0] = value.M(0, 0); _m[1] = value.M(0, 1); _m[2] = value.M(0, 2);
                _m[4] = value.M(1, 0); _m[5] = value.M(1, 1); _m[6] = value.M(1, 2);
                _m[8] = value.M(2, 0); _m[9] = value.M(2, 1); _m[10] = value.M(2, 2);
            }

        }


        public static Transform3D CreateRotationZ(Angle rotanlge)

        {
            Transform3D _T = new Transform3D();

            double cosA = System.Math.Cos(rotanlge.Rad);
            double sinA = System.Math.Sin(rotanlge.Rad);

            // Only the x–y block is filled and z passes through unchanged: with cos 0 and sin 1,
            // (1, 0, 0) goes to (0, 1, 0).
            _T._m[0] = cosA;
            _T._m[1] = -sinA;

            _T._m[4] = sinA;
            _T._m[5] = cosA;

            return _T;
        }

        public static Transform3D CreateRotationY(Angle rotanlge)
        {
            Transform3D _T = new Transform3D();
            double cosA = System.Math.Cos(rotanlge.Rad);
            double sinA = System.Math.Sin(rotanlge.Rad);
            // Rotates in the z–x plane, so the point (0, 0, 1) goes to (sin, 0, cos).
            _T._m[0] = cosA; _T._m[2] = sinA;
            _T._m[8] = -sinA; _T._m[10] = cosA;
            return _T;
        }

        public static Transform3D CreateRotationX(Angle rotanlge)
        {
            Transform3D _T = new Transform3D();
            double cosA = System.Math.Cos(rotanlge.Rad);
            double sinA = System.Math.Sin(rotanlge.Rad);
            // Rotates in the y–z plane, so the point (0, 1, 0) goes to (0, cos, sin).
            _T._m[5] = cosA; _T._m[6] = -sinA;
            _T._m[9] = sinA; _T._m[10] = cosA;
            return _T;
        }

        public static Transform3D CreateRotation(Vector3D rotAxis, Angle rotangle)
        {
            Transform3D _T = new Transform3D();
            // Uses the Rodrigues rotation formula about an axis through the origin; the axis is
            // used as given, not normalized here, so it needs unit length for a pure rotation.
            // Axis (0, 0, 1) with cos 0 and sin 1 yields m0 = 0, m1 = -1, m4 = 1, m5 = 0 and m10 =
            // 1, which matches CreateRotationZ.
            double sinA = System.Math.Sin(rotangle.Rad), cosA = System.Math.Cos(rotangle.Rad), cosA_1 = 1 - cosA;
            double x = rotAxis.X, y = rotAxis.Y, z = rotAxis.Z;

            _T._m[0] = x * x * cosA_1 + cosA;
            _T._m[1] = x * y * cosA_1 - z * sinA;
            _T._m[2] = x * z * cosA_1 + y * sinA;
            _T._m[4] = y * x * cosA_1 + z * sinA;
            _T._m[5] = y * y * cosA_1 + cosA;
            _T._m[6] = y * z * cosA_1 - x * sinA;
            _T._m[8] = z * x * cosA_1 - y * sinA;
            _T._m[9] = z * y * cosA_1 + x * sinA;
            _T._m[10] = z * z * cosA_1 + cosA;

            return _T;
        }

        public static Transform3D CreateRotation(Point3D pfix,
                                                        Vector3D u0, Vector3D u1,
                                                        Vector3D v0, Vector3D v1)
        {
            // Returns null as soon as either pair of vectors yields no basis, before any matrix is
            // built.
            Basis3D C0 = Basis3D.CreateOrthonormalBasis(u0, v0); if (C0 == null) return null;

            Basis3D C1 = Basis3D.CreateOrthonormalBasis(u1, v1); if (C1 == null) return null;


            // _T1 holds the C1 axes U, V and W as columns, so it builds a point from coordinates
            // along those axes.
            Transform3D _T1 = Transform3D.CreateRotation(C1.U.X, C1.V.X, C1.W.X, C1.U.Y, C1.V.Y, C1.W.Y, C1.U.Z, C1.V.Z, C1.W.Z);

            // _T0 holds the C0 axes as rows, so it takes a point to its dot products with U, V and
            // W; because it acts first in the product below, the composite carries the C0 frame
            // onto the C1 frame.
            Transform3D _T0 = Transform3D.CreateRotation(C0.U.X, C0.U.Y, C0.U.Z, C0.V.X, C0.V.Y, C0.V.Z, C0.W.X, C0.W.Y, C0.W.Z);

            Transform3D _T2 = _T1 * _T0;
            //set translation
            Point3D pNew = _T2.OfPoint(pfix);
            // Both factors have zero translation, so pNew is the pure rotation R·pfix. Setting t =
            // pfix − R·pfix turns the whole map into R(p − pfix) + pfix, which keeps pfix in
            // place.
            _T2._m[3] = pfix.X - pNew.X;
            _T2._m[7] = pfix.Y - pNew.Y;
            _T2._m[11] = pfix.Z - pNew.Z;

            return _T2;

        }

        /// ///////////// TRANSFORM POINT
        public Point3D OfPoint(Point3D p)
        {
            // Applies the top three rows to (x, y, z, 1); the bottom row is never read, so no
            // perspective divide takes place.
            return new Point3D
                    (p.X * _m[0] + p.Y * _m[1] + p.Z * _m[2] + _m[3],
                    p.X * _m[4] + p.Y * _m[5] + p.Z * _m[6] + _m[7],
                    p.X * _m[8] + p.Y * _m[9] + p.Z * _m[10] + _m[11]);
        }

        /// /// BASICS
        public static Transform3D operator +(Transform3D a, Transform3D b)
        {
            throw new NotSupportedException("Not supported!");
        }

        public static Transform3D operator -(Transform3D a, Transform3D b)
        {
            throw new NotSupportedException("Not supported!");
        }

        public static Transform3D operator *(Transform3D a, Transform3D b)
        {
            Transform3D res = new Transform3D();
            // Follows the same scheme as the 2D product with a stride of 4: colA moves along a row
            // of A and colB moves down a column of B, so in a*b the matrix b acts on a point
            // first.
            Func<Transform3D, int, Transform3D, int, double> Mmult = (A, row, B, col) =>
            {
                double sum = 0;
                int colA = row * 4, colB = col;
                for (int j = 0; j < 4; j++, colA++, colB += 4) sum += A._m[colA] * B._m[colB];
                return sum;
            };
            int i = 0;
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    res._m[i++] = Mmult(a, row, b, col);
            return res;

        }

        public static Transform3D operator /(Transform3D a, Transform3D b)
        {
            throw new NotSupportedException("Not supported!");
        }

        public static bool operator ==(Transform3D a, Transform3D b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            // With exactly one side null the result is false; otherwise the entries are compared
            // one by one, and the first gap above Precision.DEps2 returns false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Return true if the fields match:
            for (int i = 0; i < 15; i++)
                if (System.Math.Abs(a._m[i] - b._m[i]) > Precision.DEps2)
                    return false;

            return true;
        }

        public static bool operator !=(Transform3D a, Transform3D b)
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

            // The type check above guarantees the cast succeeds, so this defers to the tolerant
            // ==.
            Transform3D v = obj as Transform3D;
            return this == v;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(128);
            string str0 = "({0:F3}  {1:F3}  {2:F3}  {3:F4})";
            // Rotation entries print with three decimals and the translation column with four; the
            // last row has no trailing newline.
            sb.AppendFormat(str0, _m[0], _m[1], _m[2], _m[3]).AppendLine();
            sb.AppendFormat(str0, _m[4], _m[5], _m[6], _m[7]).AppendLine();
            sb.AppendFormat(str0, _m[8], _m[9], _m[10], _m[11]).AppendLine();
            sb.AppendFormat(str0, _m[12], _m[13], _m[14], _m[15]);
            return sb.ToString();
        }
        private static Transform3D _identity = null;

    }
}
