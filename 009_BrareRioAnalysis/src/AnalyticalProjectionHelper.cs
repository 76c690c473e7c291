using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
namespace BrareRio.Analysis
{
    /// <summary>
    /// Decides whether a floor's or wall's analytical surface sits at the element's top, centre or
    /// bottom face. Any case that cannot be decided falls back to Center.
    /// </summary>
    internal static class AnalyticalProjectionHelper
    {
        /// <summary>
        /// Returns the analytical projection type determined by the AlignmentMethod setting of the Floor.
        /// AlignmentMethod == AutoDetect returns a value based on the analytical model's geometry with respect to the floor's up direction.
        /// AlignmentMethod == Projection returns the projection Z of the analytical model.
        /// </summary>
        /// <param name="floor"></param>
        /// <returns></returns>
        public static SurfaceElementProjectionZ
            getAnalyticalProjectionTypeFromFloor(Floor floor)
        {
            if (floor == null)
                throw new System.ArgumentNullException();

            AnalyticalModelSurface analyticalModel =
                (AnalyticalModelSurface)floor.GetAnalyticalModel();

            // Without an analytical model there is nothing to measure, so Center is assumed.
            if (analyticalModel == null)
                return SurfaceElementProjectionZ.Center;

            SurfaceElementProjectionZ result = SurfaceElementProjectionZ.Center;

            AnalyticalAlignmentMethod alignmentMethod = analyticalModel.AlignmentMethod;
            if (alignmentMethod == AnalyticalAlignmentMethod.AutoDetect)
            {   
                // For floors, "up" is the global Z axis.
                result = getAnalyticalProjectionTypeFromSurfaceGeometry(floor, XYZ.BasisZ);
            }
            else if (alignmentMethod == AnalyticalAlignmentMethod.Projection)
            {
                result = analyticalModel.ProjectionZ;
            }
            else
            {
                Debug.rvt_assert(false);
            }
            return result;
        }

        /// <summary>
        /// Returns the analytical projection type determined by the AlignmentMethod setting of the Wall.
        /// AlignmentMethod == AutoDetect returns a value based on the analytical model's outer geometry
        /// with respect to the wall's orientation.
        /// AlignmentMethod == Projection returns the projection Z of the analytical model.
        /// </summary>
        /// <param name="wall"></param>
        /// <returns></returns>
        public static SurfaceElementProjectionZ
            getAnalyticalProjectionTypeFromWall(Wall wall)
        {
            if (wall == null)
                throw new System.ArgumentNullException();

            AnalyticalModelSurface analyticalModel =
                (AnalyticalModelSurface)wall.GetAnalyticalModel();

            if (analyticalModel == null)
                return SurfaceElementProjectionZ.Center;

            SurfaceElementProjectionZ result = SurfaceElementProjectionZ.Center;

            AnalyticalAlignmentMethod alignmentMethod = analyticalModel.AlignmentMethod;

            BrareRio.Debug.rvt_assert((alignmentMethod == Autodesk.Revit.DB.Structure.AnalyticalAlignmentMethod.AutoDetect ||
                alignmentMethod == Autodesk.Revit.DB.Structure.AnalyticalAlignmentMethod.Projection));

            if (alignmentMethod == AnalyticalAlignmentMethod.Projection)
            {
                result = analyticalModel.ProjectionZ;
            }
            else if (alignmentMethod == AnalyticalAlignmentMethod.AutoDetect)
            {
                // For walls, "up" is the opposite of the wall's Orientation, so Top and Bottom
                // refer to the wall's sides along that axis.
                result = getAnalyticalProjectionTypeFromSurfaceGeometry(wall, wall.Orientation.Negate());
            }
            return result;
        }

        /// <summary>
        /// Casts a line along the analytical face's normal through an interior point and checks
        /// where it meets the element's faces. Top or Bottom is returned only when one hit
        /// coincides with the analytical point and exactly one other hit exists. Every other layout
        /// gives Center.
        /// </summary>
        private static SurfaceElementProjectionZ
            getAnalyticalProjectionTypeFromSurfaceGeometry(Element elem, XYZ upVector)
        {
            if (elem == null || upVector == null)
                throw new System.ArgumentNullException();

            if (upVector.IsZeroLength())
                throw new System.ArgumentException("Element's up vector has zero length.");

            AnalyticalModel analyticalModel = elem.GetAnalyticalModel();

            Debug.rvt_assert(analyticalModel != null);
            if (analyticalModel == null)
                throw new System.ArgumentException("Element does not have an analytical model.");

            //  Extract geometry from the analytical model:
            Options geomOptions = new Options();
            // Only shapes are needed, not references. The same options are reused for the
            // element's geometry.
            geomOptions.ComputeReferences = false;
            geomOptions.DetailLevel = ViewDetailLevel.Fine;

            FaceCollector faceCollector = new FaceCollector();

            IList<GeometryObject> faceObjects = faceCollector.collectGeometryObjects(analyticalModel.get_Geometry(geomOptions));

            Debug.rvt_assert(faceObjects.Count == 1);
            // The analytical model must yield exactly one face.
            if (faceObjects.Count != 1)
                return SurfaceElementProjectionZ.Center;

            Face analyticalModelFace = faceObjects[0] as Face;

            Debug.rvt_assert(analyticalModelFace != null);
            if (analyticalModelFace == null)
                return SurfaceElementProjectionZ.Center;

            //  Compute an interior point to the face of the analytical model:
            BoundingBoxUV bboxUV = analyticalModelFace.GetBoundingBox();

            double maxUDistFromMinU = Math.Abs(bboxUV.Max.U - bboxUV.Min.U);
            double maxVDistFromMinV = Math.Abs(bboxUV.Max.V - bboxUV.Min.V);

            UV midPointUV = null; 
            int uvTestAttempts = 0;

            // This searches for a point inside the face, starting at the middle of its UV box and
            // moving toward Min. Each attempt sits at 0.75 of the previous offset: with a range of
            // 8 the offsets are 4, 3, 2.25 and so on. It stops after 10 attempts or when the U
            // offset reaches zero.
            do
            {
                ++uvTestAttempts;
                maxUDistFromMinU *= 0.5;
                maxVDistFromMinV *= 0.5;

                midPointUV = new UV(bboxUV.Min.U + maxUDistFromMinU, bboxUV.Min.V + maxVDistFromMinV);
                if (analyticalModelFace.IsInside(midPointUV))
                    break;

                // The uv point is usually NOT the midpoint of the range [Min, Max]
                // Expand by 0.5 * range(U, VV) if the first iteration was not successes:
                maxUDistFromMinU *= 1.5;
                // This undoes the coming halving by 1.5, so the next point lands at 0.75 of this
                // offset.
                maxVDistFromMinV *= 1.5;

            } while (uvTestAttempts < 10 && Utils.Math.isGreater(maxUDistFromMinU, 0));

            BrareRio.Debug.rvt_assert(analyticalModelFace.IsInside(midPointUV));
            // If no interior point was found, the result is Center.
            if (!analyticalModelFace.IsInside(midPointUV))
                return SurfaceElementProjectionZ.Center;

            XYZ analyticalModelPoint = analyticalModelFace.Evaluate(midPointUV);

            //  Extract geometry from the element (floor or wall):
            IList<GeometryObject> elemFaces = faceCollector.collectGeometryObjects(elem.get_Geometry(geomOptions));

            XYZ normalizedMidPointNormal = analyticalModelFace.ComputeNormal(midPointUV);
            // The line is unbound, so faces on both sides of the analytical surface are hit.
            Line line = Line.CreateUnbound(analyticalModelPoint, normalizedMidPointNormal);

            //  Find all points of intersection between the face's normal and the floor's faces.
            List<XYZ> pointsOtherThanAnalyticPoint = new List<XYZ>();
            IntersectionResultArray intersections = null;

            bool isAnyIntersectionEqualToAnalyticPoint = false;

            foreach (GeometryObject elemGeomObject in elemFaces)
            {
                Face face = elemGeomObject as Face;
                BrareRio.Debug.rvt_assert(face != null);
                if (face == null)
                    continue;

                SetComparisonResult result = face.Intersect(line, out intersections);
                // Only faces the line crosses in exactly one point are used.
                if (result != SetComparisonResult.Overlap)
                    continue;

                Debug.rvt_assert(intersections.Size == 1);
                if (intersections.Size != 1)
                    continue;

                IntersectionResult intersection = intersections[0];

                // A hit at the analytical point itself means the analytical surface lies on one of
                // the element's faces.
                if (analyticalModelPoint.IsAlmostEqualTo(intersection.XYZPoint))
                {
                    Debug.rvt_assert(isAnyIntersectionEqualToAnalyticPoint == false); // Never occurred in test model. This case is skipped as this never shoudl happen.
                    isAnyIntersectionEqualToAnalyticPoint = true;
                    continue;
                }

                pointsOtherThanAnalyticPoint.Add(intersection.XYZPoint);
            }

            // A surface lying on no face, such as one inside the element's thickness, gives
            // Center.
            if (!isAnyIntersectionEqualToAnalyticPoint)
                return SurfaceElementProjectionZ.Center;

            Debug.rvt_assert(pointsOtherThanAnalyticPoint.Count == 1);
            if (pointsOtherThanAnalyticPoint.Count != 1)
                return SurfaceElementProjectionZ.Center;

            //  Find the vector (direction) pointing from the analytical point towards the floor's point.
            XYZ lastIntersectionPoint = pointsOtherThanAnalyticPoint[0];
            XYZ analytPointToIntersectionPointVector = (lastIntersectionPoint - analyticalModelPoint).Normalize();

            Debug.rvt_assert(analytPointToIntersectionPointVector.IsZeroLength() == false);
            if (analytPointToIntersectionPointVector.IsZeroLength())
                return SurfaceElementProjectionZ.Center;

            //  Compute the angle between the measurement direction vector and the floor's normal
            if (BrareRio.Utils.Math.isGreater(analytPointToIntersectionPointVector.AngleTo(upVector), Math.PI*0.5))
                //  The element's other face lies below the analytical surface
                return SurfaceElementProjectionZ.Top;
            else
                //  The element's other face lies above the analytical surface
                return SurfaceElementProjectionZ.Bottom;
        }
    }
}
