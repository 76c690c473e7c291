/*
 * Decides whether an edge runs perpendicular to a stored direction, with both seen in the plane of
 * a stored normal. Each edge becomes a curve and is moved by an optional transform. A line is
 * judged by its in-plane angle to the direction, and a cyclic arc by whether its normal is
 * parallel to the stored normal. Any other geometry throws, so callers must pass edges only.
 */
using Autodesk.Revit.DB;
using System;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// The direction defines to which GeometryObjects should be filtered
    /// depending on the stored normal.
    /// If direction is orthogonal to, the normal, only geometry objects
    /// which are orthogonal to the normal will be accepted
    /// and vice versa.
    /// </summary>
    public class EdgeOrthogonalityFilter: GeometryObjectFilterBase
    {
        XYZ m_direction;
        
        XYZ m_normal;

        /// <summary>
        /// Identity by default, so edges are judged in their own coordinates until the write-only
        /// setter is used.
        /// </summary>
        Transform m_geometryTransformation = Transform.Identity;
        public Transform GeometryTransformation
        {
            set
            {
                m_geometryTransformation = value;
            }
        }

        public EdgeOrthogonalityFilter(XYZ direction, XYZ normal)
        {
            m_direction = direction.Normalize();
            m_normal = normal.Normalize();
            if (m_normal == null || m_direction == null)
            {
                throw new ArgumentNullException();
            }
            // Both vectors are normalized first, so any direction pointing the same way as the
            // normal is rejected, whatever its length.
            if (m_direction.IsAlmostEqualTo(m_normal))
            {
                throw new ArgumentException("Direction must not be equal to plane normal.");
            }
        }

        protected override bool subPassesFilter(GeometryObject geo)
        {
            if (geo == null)
            {
                throw new ArgumentNullException();
            }

            Edge edge = geo as Edge;
            if (edge == null)
            {
                throw new Exception("EdgeOrthogonalityFilter can filter Edges only.");
            }

            Curve curve = edge.AsCurve();
            curve = curve.CreateTransformed(m_geometryTransformation);
            Line line = curve as Line;
            Arc arc = curve as Arc;
            if (line != null)
            {
                // A line along the normal projects to a point, so it has no in-plane angle and
                // fails.
                if (GeometryHelper.isParallel(line.Direction, m_normal))
                {
                    return false;
                }
                else
                {
                    // The angle is measured around the normal. For example, with direction X and
                    // normal Z, a line along Y gives π/2 and passes, one along -Y gives 3π/2 and
                    // passes, and one along X gives 0 and fails.
                    double radAngle = m_direction.AngleOnPlaneTo(line.Direction, m_normal);
                    if (BrareRio.Utils.Math.isEqual(radAngle, System.Math.PI / 2.0)
                        || BrareRio.Utils.Math.isEqual(radAngle, 3.0 * System.Math.PI / 2.0))
                    {
                        return true;
                    }
                    
                    return false;
                }
            }
            else if (arc != null
                && arc.IsCyclic)
            {
                return GeometryHelper.isParallel(arc.Normal, m_normal);
            }

            throw new Exception("EdgeOrthogonalityFilter can filter Edges of type Line only.");
        }
    }
}
