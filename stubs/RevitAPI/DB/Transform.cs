// Stand-in for the Revit API (Autodesk.Revit.DB.Transform): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>An affine map: p -> Origin + p.X * BasisX + p.Y * BasisY + p.Z * BasisZ.</summary>
    public class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin;
            BasisX = source.BasisX;
            BasisY = source.BasisY;
            BasisZ = source.BasisZ;
        }

        private Transform()
        {
        }

        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;

        public XYZ get_Basis(int dimension) => dimension == 0 ? BasisX : dimension == 1 ? BasisY : dimension == 2 ? BasisZ : throw new ArgumentOutOfRangeException(nameof(dimension));

        /// <summary>A new identity each time, so callers may change it.</summary>
        public static Transform Identity => new Transform();

        public static Transform CreateTranslation(XYZ vector) => new Transform { Origin = vector };

        /// <summary>Rotation by angle (radians) about an axis through the origin.</summary>
        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ u = axis.Normalize();
            Func<XYZ, XYZ> rotate = v => v * Math.Cos(angle) + u.CrossProduct(v) * Math.Sin(angle) + u * (u.DotProduct(v) * (1 - Math.Cos(angle)));
            Transform t = new Transform { BasisX = rotate(XYZ.BasisX), BasisY = rotate(XYZ.BasisY), BasisZ = rotate(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }

        public double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));

        /// <summary>The length of the first basis vector, the scale of a conformal transform.</summary>
        public double Scale => BasisX.GetLength();

        public bool IsIdentity => Origin.IsAlmostEqualTo(XYZ.Zero) && BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);

        public XYZ OfVector(XYZ vector) => BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z;

        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        public Transform ScaleBasis(double scale) => new Transform { Origin = Origin, BasisX = BasisX * scale, BasisY = BasisY * scale, BasisZ = BasisZ * scale };

        /// <summary>this * right: right is applied first.</summary>
        public Transform Multiply(Transform right) => new Transform
        {
            Origin = OfPoint(right.Origin),
            BasisX = OfVector(right.BasisX),
            BasisY = OfVector(right.BasisY),
            BasisZ = OfVector(right.BasisZ)
        };

        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);

        public Transform Inverse
        {
            get
            {
                double det = Determinant;
                if (Math.Abs(det) < 1.0e-12)
                    throw new InvalidOperationException("The transform is not invertible.");
                // Rows of the inverse of the basis matrix are the cross products divided by the determinant.
                XYZ r0 = BasisY.CrossProduct(BasisZ) / det;
                XYZ r1 = BasisZ.CrossProduct(BasisX) / det;
                XYZ r2 = BasisX.CrossProduct(BasisY) / det;
                Transform inv = new Transform
                {
                    BasisX = new XYZ(r0.X, r1.X, r2.X),
                    BasisY = new XYZ(r0.Y, r1.Y, r2.Y),
                    BasisZ = new XYZ(r0.Z, r1.Z, r2.Z)
                };
                inv.Origin = inv.OfVector(Origin).Negate();
                return inv;
            }
        }

        /// <summary>The mirror image in the plane.</summary>
        public static Transform CreateReflection(Plane plane)
        {
            XYZ n = plane.Normal;
            Func<XYZ, XYZ> mirror = v => v - n * (2.0 * v.DotProduct(n));
            Transform t = new Transform { BasisX = mirror(XYZ.BasisX), BasisY = mirror(XYZ.BasisY), BasisZ = mirror(XYZ.BasisZ) };
            t.Origin = n * (2.0 * plane.Origin.DotProduct(n));
            return t;
        }

        /// <summary>True when the basis is orthogonal with equal lengths (no shear, uniform scale).</summary>
        public bool IsConformal
        {
            get
            {
                double l = BasisX.GetLength();
                return Math.Abs(BasisY.GetLength() - l) < 1.0e-9 && Math.Abs(BasisZ.GetLength() - l) < 1.0e-9
                    && Math.Abs(BasisX.DotProduct(BasisY)) < 1.0e-9 && Math.Abs(BasisY.DotProduct(BasisZ)) < 1.0e-9 && Math.Abs(BasisZ.DotProduct(BasisX)) < 1.0e-9;
            }
        }
    }
}
