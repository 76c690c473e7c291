using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using BrareRio.Utils;

namespace BrareRio.DBUtils
{
    /**
     * Represents a rectangular Box that is oriented parallel to the XYZ axes in the Model coordinate system.
     * It has a unique extension and therefore no more general rotation.
     */
    public class BoundingBox
    {
        ///<summary>
        /// Default constructor.
        ///</summary>
        public BoundingBox()
        {
            // The default box is a single point at the origin; extendBy treats this zero-size box
            // as empty.
            m_box = new BoundingBoxXYZ();
            m_box.Max = new XYZ(0, 0, 0);
            m_box.Min = new XYZ(0, 0, 0);
        }

        /**
         * Creates an instance that has the same location and transformation as the shifted box.
         * @throws ArgumentNullException if Box is null
         */
        ///<summary>
        /// Creates a BoundingBox from a BoundingBoxXYZ.
        ///</summary>
        public BoundingBox(BoundingBoxXYZ box)
        {
            if (box == null)
            {
                throw new ArgumentNullException();
            }
            m_box = new BoundingBoxXYZ();
            m_box.Min = box.Min;
            m_box.Max = box.Max;
            m_box.Transform = box.Transform;

            // center the box properly by shifting the transform
            // Revit BoundingBoxXYZ allows for a very strange box definition, e.g. min(1,0,0) max(-1,0,0)

            XYZ center = getCenterPoint();
            // The constructor rebuilds the box so that its transform origin sits at the world
            // center and Min/Max run symmetrically around local zero.
            if (!center.IsAlmostEqualTo(m_box.Transform.Origin))
            {
                // shift curve center point to box origin
                Transform newBoxTransform = m_box.Transform;
                XYZ vector = center - m_box.Transform.Origin;
                Transform shift = Transform.CreateTranslation(vector);
                newBoxTransform.Origin = shift.OfPoint(newBoxTransform.Origin);
                m_box.Transform = newBoxTransform;

                Debug.rvt_assert(m_box.Transform.Origin.IsAlmostEqualTo(center));

                // fix box min and max
                double lenX = System.Math.Abs(m_box.Max.X - m_box.Min.X);
                double lenY = System.Math.Abs(m_box.Max.Y - m_box.Min.Y);
                double lenZ = System.Math.Abs(m_box.Max.Z - m_box.Min.Z);
                XYZ newMax = new XYZ(-lenX * 0.5, -lenY * 0.5, -lenZ * 0.5);
                XYZ newMin = new XYZ(lenX * 0.5, lenY * 0.5, lenZ * 0.5);
                m_box.Min = newMax;
                m_box.Max = newMin;
            }
        }

        // the Max and Min properties of the BoundingBoxXYZ are not enough
        // the box can be rotated in space, we need to maintain the Transform member variable

        /**
         * Gets or sets the upper-right-back corner of the box in local coordinates.
         */
        public XYZ Max
        {
            get
            {
                return m_box.Max;
            }
            set
            {
                m_box.Max = value;
            }
        }

        /**
         * Gets or sets the bottom-left-front corner of the box in local coordinates.
         */
        public XYZ Min
        {
            get
            {
                return m_box.Min;
            }
            set
            {
                m_box.Min = value;
            }
        }

        /**
         * Gets the location of the Box Center in World Coordinates.
         * As the BoundingBox is always axis-aligned in model coordinates, this is an invariant.
         */
        public XYZ Center
        {
            get
            {
                // This is the midpoint of local Min and Max, mapped to world by the Transform.
                return m_box.Transform.OfPoint(0.5 * (m_box.Min + m_box.Max));
            }
        }

        ///<summary>
        /// Gets the underlying BoundingBoxXYZ.
        ///</summary>
        public BoundingBoxXYZ getAsBoundingBoxXYZ()
        {
            BoundingBoxXYZ box = new BoundingBoxXYZ();
            box.Min = m_box.Min;
            box.Max = m_box.Max;
            box.Transform = m_box.Transform;
            return box;
        }

        /**
         * Extend the bounding box to contain the given point.
         * @throws ArgumentNullException if Point is null
         */
        ///<summary>
        /// Extend the BoundingBox to contain the provided point.
        ///</summary>
        public void extendBy(XYZ p)
        {
            p = m_box.Transform.Inverse.OfPoint(p);
            // A box at most 1e-8 in every direction counts as empty, so the first point resets it
            // instead of being merged with the origin.
            if (m_box.Max.X - m_box.Min.X > 0.00000001 || m_box.Max.Y - m_box.Min.Y > 0.00000001 || m_box.Max.Z - m_box.Min.Z > 0.00000001)
            {
                // The point is compared with local Min/Max after being mapped into the box frame.
                m_box.Min = new XYZ(System.Math.Min(m_box.Min.X, p.X), System.Math.Min(m_box.Min.Y, p.Y), System.Math.Min(m_box.Min.Z, p.Z));
                m_box.Max = new XYZ(System.Math.Max(m_box.Max.X, p.X), System.Math.Max(m_box.Max.Y, p.Y), System.Math.Max(m_box.Max.Z, p.Z));
            }
            else
            {
                // The first point gives a tiny box of 2e-8 per side, so the next call sees it as
                // non-empty.
                m_box.Min = new XYZ(p.X - 0.00000001, p.Y - 0.00000001, p.Z - 0.00000001);
                m_box.Max = new XYZ(p.X + 0.00000001, p.Y + 0.00000001, p.Z + 0.00000001);
            }
        }

        /**
         * Extend the bounding box to also bound the given box.
         * @throws ArgumentNullException if Box is null
         */
        ///<summary>
        /// Extend the BoundingBox to be a bounding box for both boxes.
        ///</summary>
        public void extendBy(BoundingBoxXYZ box)
        {
            // Empty or inverted input boxes are ignored; all eight transformed corners are added.
            if (box.Max.X - box.Min.X > 0.00000001 || box.Max.Y - box.Min.Y > 0.00000001 || box.Max.Z - box.Min.Z > 0.00000001)
            {
                XYZ min = box.Transform.OfPoint(box.Min);
                XYZ max = box.Transform.OfPoint(box.Max);
                extendBy(min);
                extendBy(max);
                for (int i = 1; i < 7; i++)
                {
                    extendBy(box.Transform.OfPoint(new XYZ((i & 1) == 0 ? box.Min.X : box.Max.X, (i & 2) == 0 ? box.Min.Y : box.Max.Y, (i & 4) == 0 ? box.Min.Z : box.Max.Z)));
                }
            }
        }

        /**
         * Sets the coordinate system for the bounding box, considering its orientation in space.
         * Both provided vectors must be orthogonal and normalized.
         * This performs reorientation and resizing of the box.
         * Due to Revit shortcomings, this may also cause rounding issues for some coordinates.
         * @throws ArgumentNullException if any XYZ is null
         * @throws ArgumentException if the x and z axes are not orthogonal (within tolerance)
         */
        ///<summary>
        /// Sets the coordinate system for the BoundingBox, considering its orientation in space.
        /// The provided axes must be orthogonal and normalized.
        /// This performs resizing of the box.
        /// Due to Revit shortcomings, this may also cause rounding issues for some coordinates.
        ///</summary>
        public void setCoordinateSystemFromXAndZ(XYZ x, XYZ z)
        {
            if (x == null || z == null)
            {
                throw new ArgumentNullException();
            }
            // The axes are normalized here, so callers may pass unnormalized vectors, but not
            // zero-length ones.
            x = x.Normalize();
            z = z.Normalize();
            if (!GeometryHelper.isOrthogonal(x, z))
            {
                throw new ArgumentException("x and z must be orthogonal");
            }

            XYZ currentBaseX = m_box.Transform.BasisX;
            XYZ currentBaseY = m_box.Transform.BasisY;
            XYZ currentBaseZ = m_box.Transform.BasisZ;
            XYZ currentCrossBaseZX = currentBaseZ.CrossProduct(currentBaseX);
            Debug.rvt_trace("Current base: (" + currentBaseX.ToString() + ") (" + currentBaseY.ToString() + ") (" + currentBaseZ.ToString() + ")");
            Debug.rvt_trace("Current base: (" + Utils.Math.isAlmostEqualTo(currentBaseX.GetLength(), 1.0) + ") (" + Utils.Math.isAlmostEqualTo(currentBaseY.GetLength(), 1.0) + ") (" + Utils.Math.isAlmostEqualTo(currentBaseZ.GetLength(), 1.0) + ")");
            Debug.rvt_trace("Current base: (" + Utils.Math.isAlmostEqualTo(currentCrossBaseZX.GetLength(), 1.0) + ")");

            // create new orthogonal box coordinates
            Transform newBoxBase = Transform.Identity;
            newBoxBase.BasisX = x;
            newBoxBase.BasisZ = z;
            // Z x X gives a right-handed Y, so the new basis is orthonormal when x and z are.
            newBoxBase.BasisY = z.CrossProduct(x);

            // map current box to new coordinate system
            Transform currentLocalToNewLocal = m_box.Transform.Inverse;
            // Only the rotation is kept, so the box turns around its current origin and its center
            // does not move.
            currentLocalToNewLocal.Origin = XYZ.Zero;
            Transform finalTransform = currentLocalToNewLocal.Multiply(newBoxBase);

            XYZ newMin, newMax;
            // Min/Max are refitted to the eight rotated corners, so the box grows to contain the
            // old one; repeated calls can keep making it larger.
            getMinMaxForTightlyFitRotation(finalTransform, out newMin, out newMax);
            m_box.Min = newMin;
            m_box.Max = newMax;
            m_box.Transform = m_box.Transform.Multiply(finalTransform);

            // output new base axes
            XYZ newBoxBaseX = m_box.Transform.BasisX;
            XYZ newBoxBaseY = m_box.Transform.BasisY;
            XYZ newBoxBaseZ = m_box.Transform.BasisZ;
            Debug.rvt_trace("New base: (" + newBoxBaseX.ToString() + ") (" + newBoxBaseY.ToString() + ") (" + newBoxBaseZ.ToString() + ")");
        }

        /**
         * Performs a rotation of the bounding box around the provided axis.
         * No resizing is performed, the box will keep previous max and min, but different transformation.
         * @throws ArgumentNullException if Axis is null
         */
        public void rotate(XYZ axis, double angle)
        {
            // Rotating about the box's own origin would add translation; the assert expects none,
            // and the origin is forced to zero anyway so the center stays fixed.
            Transform rotation = Transform.CreateRotationAtPoint(axis, angle, m_box.Transform.Origin);
            Debug.rvt_assert(rotation.Origin.IsAlmostEqualTo(XYZ.Zero));
            rotation.Origin = XYZ.Zero; //numerical safety
            // Only the Transform changes, not Min/Max, so the box keeps its size.
            m_box.Transform = m_box.Transform.Multiply(rotation);
        }

        /**
         * Creates model lines along the edges of the box for debug purposes.
         * Additional lines for center point and coordinate axes are created.
         */
        ///<summary>
        /// Creates model lines along the edges of the box for debug purposes.
        /// Additional lines for center point and coordinate axes are created.
        ///</summary>
        public void draw(Creator creator)
        {
            IList<XYZ> corners = getCornerPoints(true);

            // bottom
            /*
             * 7 -- 6
             * |    |
             * 0 -- 5
             */
            for (int i = 0; i < 7; i++)
            {
                if (i != 3)
                {
                    creator.newModelLine(corners[i], corners[i + 1]);
                }
            }

            // sides
            for (int i = 0; i < 4; i++)
            {
                creator.newModelLine(corners[i], corners[i + 4]);
            }

            // missing ones
            creator.newModelLine(corners[0], corners[3]);
            creator.newModelLine(corners[4], corners[7]);

            // illustrate transformation
            Transform world2Local;
            try
            {
                // A transform that cannot be inverted stops the drawing after the edges and skips
                // the axis markers.
                world2Local = m_box.Transform.Inverse;
            }
            catch
            {
                return;
            }
            XYZ center = getCenterPoint();
            XYZ centerLocal = world2Local.OfPoint(center);
            // The axis markers are 1/10, 2/10 and 3/10 of the diagonal, so X, Y and Z can be told
            // apart by length.
            double systemMarkerSize = m_box.Max.DistanceTo(m_box.Min) / 10;

            creator.newModelLine(centerLocal, centerLocal + m_box.Transform.BasisX.Normalize() * systemMarkerSize);
            creator.newModelLine(centerLocal, centerLocal + m_box.Transform.BasisY.Normalize() * systemMarkerSize * 2);
            creator.newModelLine(centerLocal, centerLocal + m_box.Transform.BasisZ.Normalize() * systemMarkerSize * 3);

        }

        /**
         * Returns the vertices of the box in a defined order, see docs.
         * @return An IList with 8 vertices
         */
        ///<summary>
        /// Returns the vertices of the box in a defined order, see docs.
        ///</summary>
        public IList<XYZ> getCornerPoints(bool modelCoordinates)
        {
            XYZ min, max;
            min = m_box.Min;
            max = m_box.Max;

            // bottom
            /*
             * 7 -- 6
             * |    |
             * 0 -- 5
             */
            var corners = new List<XYZ>();
            // Corner order: 0 min, 1-3 on the min-X face, 4-5 on the max-X face with min Y, 6 max,
            // 7 max X/Y with min Z.
            corners.Add(min);

            XYZ firstEdgePoint = new XYZ(min.X, min.Y, max.Z);
            corners.Add(firstEdgePoint);

            XYZ secondEdgePoint = new XYZ(min.X, max.Y, max.Z);
            corners.Add(secondEdgePoint);

            XYZ thirdEdgePoint = new XYZ(min.X, max.Y, min.Z);
            corners.Add(thirdEdgePoint);

            XYZ forthEdgePoint = new XYZ(max.X, min.Y, min.Z);
            corners.Add(forthEdgePoint);

            XYZ fifthEdgePoint = new XYZ(max.X, min.Y, max.Z);
            corners.Add(fifthEdgePoint);

            corners.Add(max);

            XYZ sixthEdge = new XYZ(max.X, max.Y, min.Z);
            corners.Add(sixthEdge);

            if (modelCoordinates)
            {
                for (int i = 0; i < corners.Count; i++)
                {
                    corners[i] = m_box.Transform.OfPoint(corners[i]);
                }
            }

            return corners;
        }

        /**
         * Determines whether the provided Curve is fully inside the box.
         * Note: For performance reasons, Curve.Tessellate() is used, which has a very high detail rate.
         * This may produce incorrect results.
         * @throws ArgumentNullException if Curve is null
         */
        ///<summary>
        /// Determines whether the provided Curve is fully inside the box.
        /// Note: For performance reasons, Curve.Tesselate() is used, which has a very high detail rate.
        /// This may produce incorrect results.
        ///</summary>
        public bool isInside(Curve curve)
        {
            // box is always in local coordinates

            // now we need to consider the curve coordinates and can exploit the global position
            Curve transformedCurve = curve.CreateTransformed(m_box.Transform.Inverse);

            Application.Instance.logWarning("Performance warning: Using Curve.Tesselate().");
            // The original curve is tessellated, not transformedCurve; each point is tested by
            // isInside(XYZ), which applies the inverse transform itself.
            foreach (XYZ pt in curve.Tessellate())
            {
                if (!isInside(pt))
                {
                    return false;
                }
            }
            return true;
        }

        /*
         * Returns whether the provided Curve has at least one point that is inside the box.
         * Note: This function is very expensive if the provided Curve has many tesselation points AND is outside.
         * @throws ArgumentNullException if Curve is null
         */
        ///<summary>
        /// Determines whether the provided Curve has at least one point inside the box.
        /// Note: For performance reasons, Curve.Tesselate() is used, which has a very high detail rate.
        /// This may produce incorrect results.
        ///</summary>
        public bool isPartiallyInside(Curve curve)
        {
            Application.Instance.logWarning("Performance warning: Using Curve.Tesselate().");
            // Tessellation points are tested first; the plane checks below run only if none of
            // them is inside.
            IList<XYZ> points = curve.Tessellate();
            foreach (XYZ point in points)
            {
                if (isInside(point))
                {
                    return true;
                }
            }

            // additionally perform an expensive intersect operation with up to six planes
            var planes = new List<Plane>();

            XYZ min = null, max = null;
            getMinMaxInModelCoordinates(out min, out max);

            // The planes follow the box axes through the world min and max corners, so they match
            // the box faces.
            planes.Add(Plane.CreateByNormalAndOrigin(m_box.Transform.BasisX, min));
            planes.Add(Plane.CreateByNormalAndOrigin(m_box.Transform.BasisY, min));
            planes.Add(Plane.CreateByNormalAndOrigin(m_box.Transform.BasisZ, min));
            planes.Add(Plane.CreateByNormalAndOrigin(m_box.Transform.BasisX, max));
            planes.Add(Plane.CreateByNormalAndOrigin(m_box.Transform.BasisY, max));
            planes.Add(Plane.CreateByNormalAndOrigin(m_box.Transform.BasisZ, max));
            Debug.rvt_assert(planes.Count == 6);
            foreach (Plane plane in planes)
            {
                for (int i = 0; i < points.Count - 1; i++)
                {
                    XYZ startPoint = points[i];
                    XYZ endPoint = points[i + 1];
                    XYZ direction = (endPoint - startPoint).Normalize();
                    // Segments parallel to a plane are skipped so the line intersection is
                    // defined; the curve-level test is repeated for every segment.
                    if (!GeometryHelper.isOrthogonal(plane.Normal, direction) && CurveGeometryHelper.intersectsPlane(curve, plane))
                    {
                        XYZ intersection = GeometryHelper.intersect(plane, startPoint, direction);
                        if (isInside(intersection))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /**
         * Determines whether the provided Point is inside the box.
         * The function returns true if the Point is on the surface of the box.
         * @throws ArgumentNullException if Point is null
         */
        ///<summary>
        /// Determines whether the provided point is inside the box.
        /// The function returns true if the Point is on the surface of the box.
        ///</summary>
        public bool isInside(XYZ pt)
        {
            //to simulate that the box is always in local coordinates:
            XYZ point = m_box.Transform.Inverse.OfPoint(pt);

            return BrareRio.Utils.Math.isGreaterOrEqual(point.X, m_box.Min.X) && BrareRio.Utils.Math.isLessOrEqual(point.X, m_box.Max.X) && BrareRio.Utils.Math.isGreaterOrEqual(point.Y, m_box.Min.Y) && BrareRio.Utils.Math.isLessOrEqual(point.Y, m_box.Max.Y) && BrareRio.Utils.Math.isGreaterOrEqual(point.Z, m_box.Min.Z) && BrareRio.Utils.Math.isLessOrEqual(point.Z, m_box.Max.Z);
        }

        private XYZ getCenterPoint()
        {
            XYZ min, max;
            getMinMaxInModelCoordinates(out min, out max);

            // For a degenerate box (Min equal to Max) the direction is zero, so the center comes
            // out at min.
            XYZ dir = (max - min).Normalize();
            double distance = min.DistanceTo(max);
            XYZ center = min + dir * distance / 2;

            // this is a nonmoving thing, is actually constant in space
            return center;
        }

        // return the Min and Max in world coordinates when using m_box.Transform
        private void getMinMaxInModelCoordinates(out XYZ min, out XYZ max)
        {
            min = XYZ.Zero;
            max = XYZ.Zero;
            Transform rotationToModel;
            try
            {
                // Transform returns a copy, so clearing its origin here does not change the stored
                // box transform.
                rotationToModel = m_box.Transform;
                rotationToModel.Origin = XYZ.Zero;
            }
            catch
            {
                return;
            }
            // The origin is added back by hand after the rotation, which gives the same result as
            // applying the full transform.
            min = m_box.Transform.Origin + rotationToModel.OfPoint(m_box.Min);
            max = m_box.Transform.Origin + rotationToModel.OfPoint(m_box.Max);
        }

        // apply transform to all box corners, that is, rotate the box
        // then get min and max again
        private void getMinMaxForTightlyFitRotation(Transform xform, out XYZ min, out XYZ max)
        {
            min = XYZ.Zero;
            max = XYZ.Zero;
            // Only the rotation part is used; it is inverted so the corners are expressed in the
            // new axes.
            xform.Origin = XYZ.Zero;
            try
            {
                xform = xform.Inverse;
                xform.Origin = XYZ.Zero;
            }
            catch
            {
                // An inversion failure returns zero Min/Max, which collapses the box.
                return;
            }

            // bounding box of the rotated box
            IList<XYZ> corners = getCornerPoints(false);
            var transformedCorners = new List<XYZ>();
            foreach (XYZ corner in corners)
            {
                transformedCorners.Add(xform.OfPoint(corner));
            }

            double minX = double.PositiveInfinity, minY = double.PositiveInfinity, minZ = double.PositiveInfinity;
            double maxX = double.NegativeInfinity, maxY = double.NegativeInfinity, maxZ = double.NegativeInfinity;

            foreach (XYZ point in transformedCorners)
            {
                minX = System.Math.Min(minX, point.X);
                minY = System.Math.Min(minY, point.Y);
                minZ = System.Math.Min(minZ, point.Z);
                maxX = System.Math.Max(maxX, point.X);
                maxY = System.Math.Max(maxY, point.Y);
                maxZ = System.Math.Max(maxZ, point.Z);
            }

            min = new XYZ(minX, minY, minZ);
            max = new XYZ(maxX, maxY, maxZ);
        }

        private BoundingBoxXYZ m_box;
    }
}
