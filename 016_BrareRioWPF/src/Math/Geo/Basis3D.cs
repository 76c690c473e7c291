using System;
using System.Text;

using BrareRio.WPF.Math.Geo;

// ReSharper disable once CheckNamespace
namespace BrareRio.WPF.Math.Geo
{
    /// <summary>
    /// A base3d is defined as a 3D coordinate system by two/three base (perpendiculat vectors).
    /// Here we strictly consider orthonormal basis, though it's not strictly necessary.
    /// </summary>
    public class Basis3D
    {
        private Vector3D _u;
        public Vector3D U => _u;
        private Vector3D _v;
        public Vector3D V => _v;
        private Vector3D _w;
        public Vector3D W => _w;

        private Basis3D() { }

        /// <summary>
        /// Returns a basis with identical X,Z and Y axes and the same length as the C.S. basis
        /// </summary>
        public static Basis3D CreateBasisXYZ()
        {
            var b = new Basis3D();
            b._u = Vector3D.BasisX;
            b._v = Vector3D.BasisY;
            b._w = Vector3D.BasisZ;
            return b;
        }

        /// <summary>
        /// Creates an orthonormal basis based on two vectors:
        ///  - first vector defines the basis'es X axis
        ///  - second vector defines the direction of the Y axis, its length is ignored.
        /// </summary>
        /// <returns>Null-pointer in case of wrong arguments and success otherwise</returns>
        public static Basis3D CreateOrthonormalBasis(Vector3D vec1, Vector3D vec2)
        {
            double len2V1 = vec1.Length2;
            double dotProd = vec1.DotProduct(vec2);

            if (System.Math.Abs(len2V1) < 1e-07)
                return null; // 1st is a null-vector

            var b = new Basis3D();
            b._u = vec1 / System.Math.Sqrt(len2V1);

            b._v = vec2 - vec1 * (dotProd / len2V1);
            if (b._v.Length <= Precision.DEps)
                return null; // 2nd is a null-vector or parallel to the 1st
            b._v.Normalize();

            // The third vector is x cross y
            b._w = b._u.CrossProduct(b._v);
            return b;
        }

        public override string ToString()
        {
            var str = new StringBuilder(128);
            const string format = "({0:F3}  {1:F3}  {2:F3})";
            str.AppendFormat(format, _u.X, _u.Y, _u.Z).AppendLine();
            str.AppendFormat(format, _v.X, _v.Y, _v.Z).AppendLine();
            str.AppendFormat(format, _w.X, _w.Y, _w.Z);
            return str.ToString();
        }
    }
}
