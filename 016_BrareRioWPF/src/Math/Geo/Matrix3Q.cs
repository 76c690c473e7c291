namespace BrareRio.WPF.Math.Geo
{
    /// <summary>
    /// A 3x3 matrix (the rotation block of a Transform3D), read by M(row, col).
    /// </summary>
    public struct Matrix3Q
    {
        private readonly double[] _m;

        public Matrix3Q(double m00, double m01, double m02,
                        double m10, double m11, double m12,
                        double m20, double m21, double m22)
        {
            _m = new[] { m00, m01, m02, m10, m11, m12, m20, m21, m22 };
        }

        public double M(int row, int col)
        {
            return _m[row * 3 + col];
        }
    }
}
