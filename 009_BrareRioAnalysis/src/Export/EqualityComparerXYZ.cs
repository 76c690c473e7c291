using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Compares points with a tolerance: points closer than the tolerance in every coordinate are
    /// equal; the hash is that of the point's cell on a grid of the tolerance's size.
    /// </summary>
    public class EqualityComparerXYZ : IEqualityComparer<XYZ>
    {
        private readonly double m_tolerance;

        public EqualityComparerXYZ(double tolerance)
        {
            m_tolerance = tolerance;
        }

        public bool Equals(XYZ a, XYZ b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null)
                return false;
            return a.IsAlmostEqualTo(b, m_tolerance);
        }

        public int GetHashCode(XYZ pt)
        {
            long x = (long)System.Math.Round(pt.X / m_tolerance);
            long y = (long)System.Math.Round(pt.Y / m_tolerance);
            long z = (long)System.Math.Round(pt.Z / m_tolerance);
            return (int)(x ^ (x >> 32) ^ y ^ (y >> 32) ^ z ^ (z >> 32));
        }
    }
}
