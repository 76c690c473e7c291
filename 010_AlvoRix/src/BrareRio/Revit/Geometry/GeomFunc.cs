/*
 * Static geometry helpers for Revit code: direction tests on UV and XYZ vectors, winding tests by
 * signed area, conversions between point lists, curve lists, CurveArray and CurveArrArray,
 * transforms and plane projections, containment and intersection tests, and creating model curves
 * in a document. Several members build on each other: the CurveArray winding test goes through
 * curveArray2curveSet and curveSet2curveArray, ToCurveArrayArray reuses curveSet2curveArray,
 * createModelCurves delegates to createAndGetModelCurves, and both curve-drawing methods use
 * IsParallel to pick a fallback sketch-plane normal. The class keeps no state of its own;
 * ElementContainsXYZ and the Line overload of intersection2Plane read the GeomFunc_EPS2 tolerance.
 * The drawing methods add elements to the document, so Revit requires an open transaction around
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.Utils;
using BrareRio.DBUtils;
using Math = BrareRio.Utils.Math;


namespace BrareRio.Revit.Geometry
{
    public static partial class GeomFunc
    {
        /// <summary>
        /// vector order not important for checking
        /// </summary>
        /// <param name="Vec01"></param>
        /// <param name="Vec02"></param>
        /// <returns></returns>
        public static bool IsSameDirection(UV Vec01, UV Vec02)
        {
            // Normalizing both vectors makes the dot product the cosine of the angle between them,
            // so the test ignores length. For example, (2,0) and (5,0) give 1 and return true,
            // while (1,0) and (-1,0) give -1 and return false.
            UV uVec01 = Vec01.Normalize();
            UV uVec02 = Vec02.Normalize();
            double product = uVec01.DotProduct(uVec02);
            return Math.isEqual(product, 1);
        }

        /// <summary>
        /// vector order not important for checking
        /// </summary>
        /// <param name="Vec01"></param>
        /// <param name="Vec02"></param>
        /// <returns></returns>
        public static bool IsParallel(UV Vec01, UV Vec02)
        {
            UV uVec01 = Vec01.Normalize();
            UV uVec02 = Vec02.Normalize();
            double product = uVec01.DotProduct(uVec02);
            // Taking the absolute value accepts a cosine of either 1 or -1. For example, (1,0) and
            // (-3,0) give -1, whose absolute value is 1, so they count as parallel.
            return Math.isEqual(System.Math.Abs(product), 1);
        }

        /// <summary>
        /// vector order not important for checking
        /// </summary>
        /// <param name="Vec01"></param>
        /// <param name="Vec02"></param>
        /// <returns></returns>
        public static bool IsParallel(XYZ Vec01, XYZ Vec02)
        {
            XYZ uVec01 = Vec01.Normalize();
            XYZ uVec02 = Vec02.Normalize();
            double product = uVec01.DotProduct(uVec02);
            // The same cosine test as the UV overload, applied to 3D vectors, so opposite
            // directions also count as parallel.
            return Math.isEqual(System.Math.Abs(product), 1);
        }

        /// <summary>
        /// vector order not important for checking
        /// </summary>
        /// <param name="Vec01"></param>
        /// <param name="Vec02"></param>
        /// <returns></returns>
        public static bool IsSameDirection(XYZ Vec01, XYZ Vec02)
        {
            XYZ uVec01 = Vec01.Normalize();
            XYZ uVec02 = Vec02.Normalize();
            double product = uVec01.DotProduct(uVec02);
            // Only a cosine of 1 passes, so opposite vectors such as (0,0,1) and (0,0,-2) return
            // false.
            return Math.isEqual(product, 1);
        }

        /// <summary>
        /// vector order not important for checking
        /// </summary>
        /// <param name="Vec01"></param>
        /// <param name="Vec02"></param>
        /// <returns></returns>
        public static bool IsOppositeDirection(XYZ Vec01, XYZ Vec02)
        {
            XYZ uVec01 = Vec01.Normalize();
            XYZ uVec02 = Vec02.Normalize();
            double product = uVec01.DotProduct(uVec02);
            // Only a cosine of -1 passes. For example, (1,0,0) and (-4,0,0) return true, and
            // parallel vectors with the same direction return false.
            return Math.isEqual(product, -1);
        }

        public static XYZ getOrigin(IList<Curve> mCurves, BoundingBoxXYZ bBox)
        {
            // Both endpoints of every curve are collected, so the shared endpoint of two joined
            // curves appears twice. An empty curve list makes ptList[0] throw.
            List<XYZ> ptList = new List<XYZ>();
            for (int i = 0; i < mCurves.Count; i++)
            {
                ptList.Add(mCurves[i].GetEndPoint(0));
                ptList.Add(mCurves[i].GetEndPoint(1));
            }
            XYZHeightComparer hier = new XYZHeightComparer();
            XYZlengthComparer len = new XYZlengthComparer();
            // The list is sorted twice and the method returns the point the XYZlengthComparer sort
            // places first. The bBox argument is not read.
            ptList.Sort(hier);
            ptList.Sort(len);
            return ptList[0];
        }

        /// <summary>
        /// Check if the face is clockwise
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="normal"></param>
        /// <returns></returns>
        public static bool Isclockwise(IList<Curve> curves, XYZ normal)
        {
            // The curves are reordered into a chain with a 1e-09 tolerance. When makeContiguous
            // returns null, the curves are used in their given order.
            IList<Curve> curStSet = CurveGeometryHelper.makeContiguous(curves, 1e-09);
            if (curStSet == null)
                curStSet = curves; // fallback
            IList<XYZ> pList = CurveGeometryHelper.toPolyline(curStSet);
            double signedArea = GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(pList, normal);
            // A negative signed area relative to the normal counts as clockwise. A zero area
            // returns false here, whereas IsClockwise(IList<XYZ>) returns true for zero.
            if (signedArea < 0) //clockwise
                return true;
            return false;
        }

        /// <summary>
        /// Wrap CurveArray function into IList<Curve>
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="normal"></param>
        /// <returns></returns>
        public static bool Isclockwise(CurveArray curves, XYZ normal)
        {
            // The array is converted to a list so makeContiguous can reorder it. The result is
            // then converted back to an array for toPolygon, unlike the list overload, which uses
            // toPolyline.
            IList<Curve> pCurves = CurveGeometryHelper.makeContiguous(curveArray2curveSet(curves), 1e-09);
            if (pCurves == null)
                pCurves = curveArray2curveSet(curves); // fallback
            IList<XYZ> ptsVec = CurveGeometryHelper.toPolygon(curveSet2curveArray(pCurves));
            double signedArea = GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(ptsVec, normal);
            if (signedArea < 0) //clockwise
                return true;
            return false;
        }

        public static bool Isclockwise(List<UV> pts2d, XYZ normal)
        {
            // The 2D points are lifted into the plane z = 0, so the normal given is measured
            // against points that lie in the XY plane.
            List<XYZ> outerPts = new List<XYZ>();
            foreach (UV pt in pts2d)
            {
                outerPts.Add(new XYZ(pt.U, pt.V, 0));
            }
            double signedArea = GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(outerPts, normal);
            if (signedArea < 0)
                return true;
            return false;
        }

        public static bool IsClockwise(IList<XYZ> polygon, XYZ normal)
        {
            double signedArea = GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(polygon, normal);
            // Less-or-equal makes a degenerate polygon with zero area count as clockwise.
            return Math.isLessOrEqual(signedArea, 0); //defined as clock wise
        }

        public static CurveArray uvSet2curveArr(List<UV> pts2d, double z = 0)
        {
            CurveArray curves = new CurveArray();
            // Consecutive points are joined with no closing segment, so n points give n-1 lines.
            // For example, 4 points give 3 lines. Repeated consecutive points make
            // Line.CreateBound throw.
            for (int i = 0; i < pts2d.Count - 1; i++)
            {
                Curve mcu = Line.CreateBound(new XYZ(pts2d[i].U, pts2d[i].V, z), 
                                             new XYZ(pts2d[i + 1].U, pts2d[i + 1].V, z));
                curves.Append(mcu);
            }
            return curves;
        }

        public static IList<Curve> uvSet2curveSet(List<UV> pts2d, double z = 0)
        {
            IList<Curve> curves = new List<Curve>();
            // Same as uvSet2curveArr but returns a list. The loop also joins only consecutive
            // points and adds no closing segment.
            for (int i = 0; i < pts2d.Count - 1; i++)
            {
                Curve mcu = Line.CreateBound(new XYZ(pts2d[i].U, pts2d[i].V, z), 
                                             new XYZ(pts2d[i + 1].U, pts2d[i + 1].V, z));
                curves.Add(mcu);
            }
            return curves;
        }


        public static CurveArray xyzSet2curveArr(List<XYZ> pts3d)
        {
            // With fewer than two points there is no segment, so the method asserts and returns
            // null.
            if (pts3d.Count < 2)
            {
                Debug.rvt_assert(false);
                return null;
            }

            // make sure the point list is closed
            if (!pts3d.First().IsAlmostEqualTo(pts3d.Last()))
            {
                // The closing point is appended to the caller's own list, so the caller sees it
                // afterwards. For example, A,B,C becomes A,B,C,A and yields 3 lines.
                pts3d.Add(pts3d.First());
            }

            CurveArray curves = new CurveArray();
            for (int i = 0; i < pts3d.Count - 1; i++)
            {
                Curve cu = Line.CreateBound(pts3d[i], 
                                            pts3d[i + 1]);
                curves.Append(cu);
            }
            return curves;
        }

        /// <summary>
        /// make sure the pts are in CCW, outer edges should be CW
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        public static List<Curve> xyzSet2curveSet(IList<XYZ> pts, bool close = true)
        {
            if (pts.Count < 2)
            {
                Debug.rvt_assert(false);
                return null;
            }
            // Working on a copy keeps the caller's list unchanged, unlike xyzSet2curveArr.
            List<XYZ> pts3d = new List<XYZ>(pts);
            bool bReverse = false;
            if(close)
            {
                // make sure the point list is closed
                if (!pts3d.First().IsAlmostEqualTo(pts3d.Last()))
                {
                    // The endpoints miss the default IsAlmostEqualTo tolerance but lie within
                    // 0.0001. The last point is then snapped onto the first, so no tiny closing
                    // segment is created.
                    if (pts3d.First().IsAlmostEqualTo(pts3d.Last(),0.0001))
                    {
                        // The copy has the same length as pts, so this index is its last element.
                        pts3d[pts.Count - 1] = pts3d[0];
                    }
                    else // real open case
                    {
                        // The endpoints are really apart, so the first point is appended to close
                        // the loop. With close set to false this whole block is skipped and n
                        // points give an open chain of n-1 lines.
                        pts3d.Add(pts3d.First());
                        bReverse = true;
                    }
                }
            }
            
            List<Curve> curves = new List<Curve>();
            for (int i = 0; i < pts3d.Count - 1; i++)
            {
                Curve cu = Line.CreateBound(pts3d[i], 
                                            pts3d[i + 1]);
                curves.Add(cu);
            }
            if(bReverse)
                pts3d.RemoveAt(pts3d.Count-1);
            return curves;
        }

        /// <summary>
        /// convert to curve array
        /// </summary>
        /// <param name="curveSet"></param>
        /// <returns></returns>
        public static CurveArray curveSet2curveArray(IList<Curve> curveSet)
        {
            CurveArray curveArr = new CurveArray();
            foreach(Curve cv in curveSet)
            {
                // The same Curve objects are appended in list order.
                curveArr.Append(cv);
            }
            return curveArr;
        }

        public static CurveArrArray ToCurveArrayArray(IList<IList<Curve>> curveSet)
        {
            CurveArrArray curveArr = new CurveArrArray();
            foreach (IList<Curve> set in curveSet)
            {
                // Each inner list becomes one CurveArray, and the input order is kept.
                curveArr.Append(curveSet2curveArray(set));
            }
            return curveArr;
        }

        /// <summary>
        /// curve transform
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="Xform"></param>
        /// <returns></returns>
        public static IList<Curve> XformCurves(IList<Curve> curves, Transform Xform)
        {
            IList<Curve> rst = new List<Curve>();
            foreach (Curve cv in curves)
            {
                // CreateTransformed returns a new curve, so the input curves are left as they are.
                rst.Add(cv.CreateTransformed(Xform));
            }
            return rst;
        }

        public static IList<XYZ> XformSetXYZ(IList<XYZ> points, Transform Xform)
        {
            IList<XYZ> rst = new List<XYZ>();
            foreach (XYZ pt in points)
            {
                // OfPoint applies the whole transform including translation, unlike OfVector.
                rst.Add(Xform.OfPoint(pt));
            }
            return rst;
        }

        public static IList<XYZ> orthoProjectIntoPlane(IList<XYZ> points, Plane hPlane)
        {
            IList<XYZ> rst = new List<XYZ>();
            foreach (XYZ pt in points)
            {
                // Each point is projected separately, and the output keeps the input order and
                // count.
                rst.Add(GeometryHelper.orthoProjectIntoPlane(hPlane, pt));
            }
            return rst;
        }


        /// <summary>
        /// Project the curves into the plane, the start point of each curve is skipped
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="hPlane"></param>
        /// <returns></returns>
        public static IList<XYZ> orthoProjectIntoPlane(IList<Curve> curves, Plane hPlane)
        {
            List<XYZ> rst = new List<XYZ>();
            foreach (Curve cv in curves)
            {
                IList<XYZ> ptExtent = BrareRio.DBUtils.GeometryHelper.orthoProjectIntoPlane(hPlane, cv);
                // Dropping each curve's first projected point keeps the joint shared by
                // consecutive curves from appearing twice. For a closed loop, the first curve's
                // start comes back as the last curve's end.
                ptExtent.RemoveAt(0);
                rst.AddRange(ptExtent);
            }
            return rst;
        }

        public static IList<Curve> curveArray2curveSet(CurveArray curveArr)
        {
            IList<Curve> curveSet = new List<Curve>();
            foreach (Curve curve in curveArr)
            {
                curveSet.Add(curve);
            }
            return curveSet;
        }

        public static List<XYZ> curveSet2xyzSet(IList<Curve> curveSet)
        {
            // An empty list asserts and returns an empty list, not null.
            if (curveSet.Count == 0)
            {
                Debug.rvt_assert(false, "The curve list is empty.");
                return new List<XYZ>();
            }
            IList<Curve> curveArr = curveSet;
            List<XYZ> pts3d = new List<XYZ>();
            // The result is the first curve's start plus the end of every curve but the last. A
            // closed square A→B→C→D→A therefore gives A,B,C,D with no repeated closing point. An
            // open chain loses its final endpoint. Curves are assumed to be already ordered head
            // to tail.
            pts3d.Add(curveArr.First().GetEndPoint(0));
            for (int i = 0; i < curveArr.Count - 1; i++)
            {
                pts3d.Add(curveArr[i].GetEndPoint(1));
            }
            return pts3d;
        }

        public static bool BboxContains(BoundingBoxXYZ Bbox, XYZ p1, double tol = 1e-5)
        {
            // Each bound rejects the point only when the point lies past it by more than tol and
            // is not almost equal to it. For example, Min.X = 0 and p1.X = -0.5 returns false. Min
            // and Max are compared directly and Bbox.Transform is not applied, so p1 must be in
            // the box's own coordinates.
            if (Bbox.Min.X - tol >= p1.X && !Math.isAlmostEqualTo(Bbox.Min.X, p1.X, tol))
                return false;

            if (Bbox.Max.X + tol <= p1.X && !Math.isAlmostEqualTo(Bbox.Max.X, p1.X, tol))
                return false;

            if (Bbox.Min.Y - tol >= p1.Y && !Math.isAlmostEqualTo(Bbox.Min.Y, p1.Y, tol))
                return false;

            if (Bbox.Max.Y + tol <= p1.Y && !Math.isAlmostEqualTo(Bbox.Max.Y, p1.Y, tol))
                return false;

            if (Bbox.Min.Z - tol >= p1.Z && !Math.isAlmostEqualTo(Bbox.Min.Z, p1.Z, tol))
                return false;

            if (Bbox.Max.Z + tol <= p1.Z && !Math.isAlmostEqualTo(Bbox.Max.Z, p1.Z, tol))
                return false;

            return true;
        }


        public static bool outlineContains(Outline outline, XYZ p1, double tol = 1e-5, double scale = -1)
        {
            // Scaling happens only for a positive scale that the outline accepts. Outline.Scale
            // changes the outline passed in, so the caller's outline stays scaled. The default of
            // -1 skips scaling.
            if (scale > 0)
            {
                if (outline.IsScaleValid(scale))
                {
                    outline.Scale(scale);
                }
            }
            return outline.Contains(p1, tol);
        }

        public static bool isAlmostLessOrEqual(double a, double b, double tol = 1e-5)
        {
            // a < b + tol already accepts values just above b. For example, a = 1.000005 and b = 1
            // returns true.
            return a < b + tol || Math.isAlmostEqualTo(a,b,tol);
        }

        public static bool isAlmostGreaterOrEqual(double a, double b, double tol = 1e-5)
        {
            // Mirrors isAlmostLessOrEqual: any a greater than b - tol passes.
            return a > b - tol || Math.isAlmostEqualTo(a, b, tol);
        }

        /// <summary>
        /// check whether it's in a hole
        /// </summary>
        /// <param name="tPoint"></param>
        /// <param name="serachView"></param>
        /// <returns></returns>
        public static bool ElementContainsXYZ(Element tElem, XYZ pt, View serachView, bool incNearPts = false, XYZ searchPt = null)
        {
            // Ray-casting parity test: a segment runs from pt to a point outside the element, and
            // the faces it crosses are counted. An odd count means inside.
            FaceCollector fcLLs = new FaceCollector();
            fcLLs.setCollectSymbolGeometryIfStandalone(true);
            IList<GeometryObject> tmpFaces = fcLLs.collectGeometryObjects(tElem.get_Geometry(new Options()));
            
            XYZ hmaxPt = searchPt;
            if (hmaxPt == null)
            {
                BoundingBoxXYZ hBbox = tElem.get_BoundingBox(serachView);
                // The far end is pushed past the box by one box diagonal. A box from 0 to 10 on
                // each axis gives a far point at 20,20,20. A caller-supplied searchPt replaces
                // this point.
                hmaxPt = hBbox.Max + (hBbox.Max - hBbox.Min);
            }
            Line tmpCurve = Line.CreateBound(pt, hmaxPt);
            int intersetCounter = 0;
            foreach (Face face in tmpFaces)
            {
                SetComparisonResult rst = face.Intersect(tmpCurve);
                if (incNearPts)
                {
                    // With incNearPts set, a face within GeomFunc_EPS2 of pt returns true at once,
                    // before the parity count finishes.
                    IntersectionResult projectResult = face.Project(pt);
                    if (projectResult != null)
                    {
                        if (Math.isLessOrEqual(System.Math.Abs(projectResult.Distance), GeomFunc_EPS2))
                        {
                            return true;
                        }
                    }
                }
                // Each face adds at most one to the count, however many times the segment meets
                // it.
                if (rst == SetComparisonResult.Overlap)
                {
                    intersetCounter++;
                }
            }
            // An even count, including zero, means the point is outside.
            if (intersetCounter % 2 == 0)
                return false;
            return true;
        }

        public static XYZ OffsetPoint(XYZ point, XYZ direction, double offset)
        {
            // Normalizing makes offset a true distance. For example, direction (0,0,5) with offset
            // 2 moves the point 2 units in Z.
            XYZ Pdir = direction.Normalize();
            XYZ Poff = Pdir * offset;

            return point + Poff;
        }

        public static XYZ intersection2Plane(Line tLine, Plane tPlane)
        {
            XYZ ldir = tLine.Direction;
            XYZ dir2the = tPlane.Normal;
            double ang = ldir.AngleTo(dir2the);
            double d2t = GeometryHelper.distanceToPlane(tPlane, tLine.GetEndPoint(0));
            double cos = System.Math.Cos(ang);
            // When the line is nearly parallel to the plane, the cosine is replaced by 1. The
            // point then moves by the plain distance d along the line.
            if (System.Math.Abs(cos) < GeomFunc_EPS2)
                cos = 1.0;
            // Moves from the start point along the line by d / cos(angle to the normal), towards the plane.
            // Example: distance 2 to the plane at 60° gives cos 0.5 and a step of 4 units. The
            // signed distance sets whether the step follows or opposes the line direction.
            XYZ retVal = tLine.GetEndPoint(0) - ldir * (d2t / cos);
            return retVal;
        }


        public static XYZ lineIntersectFace(Line tmpCurve, Element tElem)
        {
            FaceCollector fcLLs = new FaceCollector();
            fcLLs.setCollectSymbolGeometryIfStandalone(true);
            IList<GeometryObject> tmpFaces = fcLLs.collectGeometryObjects(tElem.get_Geometry(new Options()));
            // results is declared outside the loop. A face that is not disjoint but gives null
            // results lets the scan go on to the next face.
            IntersectionResultArray results = null;
            foreach (Face tmpFace in tmpFaces)
            {
                SetComparisonResult tmpSetRst = tmpFace.Intersect(tmpCurve, out results);
                // The scan stops at the first face that yields results, so face order from the
                // collector decides which hit is returned, not distance along the line.
                if (tmpSetRst != SetComparisonResult.Disjoint)
                {
                    if (results != null)
                        break;
                }
            }
            if (results != null && results.Size > 0)
                return (results[0].XYZPoint);
            return null;
        }

        /// <summary>
        /// Get the intersection point of the curve with the Plane
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="plane"></param>
        /// <param name="tol"></param>
        /// <returns>Null if no intersection is found</returns>
        public static XYZ intersection2Plane(IGeoCurve curve, Plane plane, double tol = 1e-8)
        {
            if (curve == null || plane == null)
            {
                throw new ArgumentNullException();
            }
            double curveLen = curve.length();
            // The curve is reduced to tessellation points, so the intersection is found on
            // straight chords between them, not on the exact curve.
            IList<XYZ> tpoiList = curve.tessellate();
            double dist = GeometryHelper.distanceToPlane(plane, tpoiList[0]);
            if (Math.isAlmostEqualTo(dist, 0, tol)) // intersect at start point
            {
                return tpoiList[0];
            }
            // The start is known to be off the plane, so this sign marks which side of the plane
            // the curve begins on.
            int currentSigh = System.Math.Sign(dist);
            dist = GeometryHelper.distanceToPlane(plane, tpoiList.Last());
            if (Math.isAlmostEqualTo(dist, 0, tol)) // intersect at end
            {
                return tpoiList.Last();
            }
            for (int i = 1; i < tpoiList.Count; i++)
            {
                double newDist = GeometryHelper.distanceToPlane(plane, tpoiList[i]);
                // A tessellation point farther from the plane than the whole curve length ends the
                // search with null.
                if (Math.isLess(curveLen,newDist))
                {
                    return null; // out of bounary
                }
                if (Math.isAlmostEqualTo(newDist, 0, tol))
                {
                    return tpoiList[i];
                }
                // A sign change means the plane lies between points i-1 and i. For example,
                // distances 3, 1, -2 switch sign at i = 2, so the chord between points 1 and 2 is
                // used.
                if (System.Math.Sign(newDist) != currentSigh)
                {
                    // Get the direction vector of Line2
                    XYZ line2Direction = (tpoiList[i - 1] - tpoiList[i]).Normalize();
                    // The plane is intersected with the line through point i along the chord,
                    // which interpolates linearly between the two points.
                    return GeometryHelper.intersect(plane, tpoiList[i], line2Direction);
                }
            }
            return null;
        }


        public static XYZ closestPt2Pt(IList<Curve> hCurves, XYZ tPoint)
        {
            // The first curve's start is the seed. An empty list makes hCurves[0] throw.
            XYZ closePoint = hCurves[0].GetEndPoint(0);
            double closestDist = closePoint.DistanceTo(tPoint);
            foreach (Curve curve in hCurves)
            {
                for (int i = 0; i < 2; i++)
                {
                    double endDist = curve.GetEndPoint(i).DistanceTo(tPoint);
                    // Strictly-less means a tie keeps the point found earlier.
                    if (endDist < closestDist)
                    {
                        closestDist = endDist;
                        closePoint = curve.GetEndPoint(i);
                    }
                }
            }
            return closePoint;
        }

        public static List<Line> getLines(IEnumerable<Curve> curves)
        {
            List<Line> lines = new List<Line>();
            foreach (Curve curve in curves)
            {
                // Only Line instances are kept. Arcs and other curve types are dropped.
                if (curve as Line != null)
                {
                    lines.Add(curve as Line);
                }
            }
            return lines;
        }

        public static void drawCurves(IList<Curve> curves, Document revitDoc, Color color = null, XYZ defNormal = null)
        {
            // Returns early when there are no curves.
            if (curves.Count == 0)
                return;
            foreach (Curve curve in curves)
            {
                XYZ p1 = curve.GetEndPoint(0);
                XYZ p2 = curve.GetEndPoint(1);
                // The cross product of the two endpoints taken as position vectors is normal to
                // the plane through the origin and both points, and that plane contains the line.
                // It is zero when the line passes through the origin. For example, (1,0,0) to
                // (2,0,0) is not vertical, so BasisZ is chosen. A vertical line gets BasisY.
                XYZ norm = (p1.CrossProduct(p2)).Normalize();
                if (norm.IsZeroLength())
                {
                    if (IsParallel(p1 - p2, XYZ.BasisZ))
                    {
                        norm = XYZ.BasisY;
                    }
                    else
                    {
                        norm = XYZ.BasisZ;
                    }
                }
                if (defNormal != null)
                {
                    // A given defNormal replaces the computed normal for every curve.
                    norm = defNormal;
                }
                Plane tmpPlane = Plane.CreateByNormalAndOrigin(norm, p1);
                // A new SketchPlane is created for each curve.
                SketchPlane skPlane = SketchPlane.Create(revitDoc, tmpPlane);
                // Family documents need FamilyCreate, and project documents use Create.
                ModelCurve tCurve = revitDoc.IsFamilyDocument ? revitDoc.FamilyCreate.NewModelCurve(curve, skPlane) : revitDoc.Create.NewModelCurve(curve, skPlane);
                if (color != null)
                {
                    GraphicsStyle gss = tCurve.LineStyle as GraphicsStyle;
                    // The colour is set on the line style's category, not on this one curve, so
                    // every curve using that category changes colour.
                    gss.GraphicsStyleCategory.LineColor = color;
                }
            }
        }

        public static void createModelCurves(IEnumerable<Curve> curves, Document revitDoc, XYZ defNormal = null, GraphicsStyle style = null)
        {
            // Same as createAndGetModelCurves, with the created list discarded.
            createAndGetModelCurves(curves, revitDoc, defNormal, style);
        }

        public static List<ModelCurve> createAndGetModelCurves(IEnumerable<Curve> curves, Document revitDoc, XYZ defNormal = null, GraphicsStyle style = null)
        {
            List<ModelCurve> rst = new List<ModelCurve>();
            // An empty input returns an empty list without touching the document.
            if (!curves.Any())
                return rst;
            foreach (Curve cv in curves)
            {
                XYZ p1 = cv.GetEndPoint(0);
                XYZ p2 = cv.GetEndPoint(1);
                XYZ norm;
                if (defNormal != null)
                {
                    norm = defNormal;
                }
                else if (cv is Line)
                {
                    // Lines use the same origin-based cross-product normal as drawCurves, with the
                    // same BasisY or BasisZ fallback.
                    norm = (p1.CrossProduct(p2)).Normalize();
                    if (norm.IsZeroLength())
                    {
                        norm = IsParallel(p1 - p2, XYZ.BasisZ) ? XYZ.BasisY : XYZ.BasisZ;
                    }
                }
                else
                {
                    // Curves other than lines take BasisZ of the derivative frame at normalized
                    // parameter 0.5.
                    Transform trsfm = cv.ComputeDerivatives(0.5, true);
                    norm = trsfm.BasisZ;
                    if (norm.IsZeroLength())
                    {
                        // If that vector has zero length, the normal is computed from the
                        // tessellated points instead.
                        norm = GeometryHelper.calculateSurfaceNormal(cv.Tessellate());
                    }
                }

                Plane tmpPlane = Plane.CreateByNormalAndOrigin(norm, p1);
                SketchPlane skPlane = SketchPlane.Create(revitDoc, tmpPlane);
                ModelCurve tCurve = revitDoc.IsFamilyDocument ? revitDoc.FamilyCreate.NewModelCurve(cv, skPlane) : revitDoc.Create.NewModelCurve(cv, skPlane);
                if (style != null)
                {
                    // The style is assigned to each created curve on its own, unlike drawCurves,
                    // which recolours a category.
                    tCurve.LineStyle = style;
                }
                rst.Add(tCurve);
            }
            return rst;
        }
    }
}
