/*
 * Models one structural member's cross-section in Revit so that its profile can be compared with
 * the member's axis. Construction records the axis curve, the element/point pairs at its ends and
 * the element's symbol-to-instance transform. The profile comes from casting a probe from the
 * centre of the element's bounding box along the axis, keeping the hit face nearest the start
 * point and reading its largest edge loop. seccionBbox turns that profile into a planar face with
 * a UV box. calculateSectionXform rotates and translates it, per MatchType flags, into a transform
 * that a dialog may confirm. initialize must run first for the cached-face path and fixed
 * direction to be used.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using BrareRio.DBUtils;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;

namespace BrareRio.Analysis.Import
{
    //Class that defines a section (RC) in FPM
    internal class SectionElement
    {
        /// <summary>
        /// Values are distinct powers of two (1, 2, 4 … 32) even though the enum carries no Flags
        /// attribute.
        /// </summary>
        public enum DistortionCode
        {
            None = 0x0,
            Analogue = 0x1,
            InRange = Analogue << 1,
            Deformed = Analogue << 2,
            Apply = Analogue << 3,
            Ignore = Analogue << 4,
            Skip = Analogue << 5
        }

        /// <summary>
        /// Bit 1 (value 1) asks for a translation, bit 2 (value 2) for projecting onto the axis
        /// plane, bit 4 for rotation and bit 8 for the extra axis rotation; for example YZ is 3,
        /// YZ_R is 7 and YZ_RT is 15.
        /// </summary>
        [Flags]
        public enum MatchType
        {
            None = 0x0,
            XYZ = 0x1,
            YZ = XYZ | (XYZ << 1),
            RT = XYZ << 2,//Rotation only according to 3rd axis
            XYZ_R = XYZ | (XYZ << 2),
            YZ_R = YZ | (XYZ << 2),
            InP_R = (XYZ << 2) | (XYZ << 3),
            XYZ_RT = XYZ | (XYZ << 2) | (XYZ << 3),
            YZ_RT = YZ | (XYZ << 2) | (XYZ << 3),
        }

        /// <summary>
        /// YZ (3) XOR XYZ (1) leaves 2, the projection bit tested in calculateSectionXform.
        /// </summary>
        private const MatchType ProjectFlag = MatchType.YZ ^ MatchType.XYZ;
        /// <summary>
        /// YZ_RT (15) XOR YZ_R (7) leaves 8, the bit that enables the rotation aligning the
        /// instance Z axis.
        /// </summary>
        private const MatchType AxisRotationFlag = MatchType.YZ_RT ^ MatchType.YZ_R;

        public DistortionCode Deformation { get { return m_deformedCode; } }

        private Document m_revitDocument;
        /// <summary>
        /// Index 0 holds the start of the axis and index 1 its end; only the element in index 0 is
        /// read for geometry and bounding boxes.
        /// </summary>
        private ElbenorPair<Element, XYZ>[] m_axisBounds;
        /// <summary>
        /// Start point and unit direction of the axis; they stay null until initialize or
        /// calculateReferenceCurves fills them.
        /// </summary>
        private XYZ m_sPoint;
        private XYZ m_direction;
        private DistortionCode m_deformedCode;

        //Calculated
        private ElbenorPair<Face, BoundingBoxUV> m_rvtFace;

        /// <summary>
        /// Axis curve; only its end points and its length are read, the length sizing the probe
        /// line in findIntersectFaces.
        /// </summary>
        private Curve m_curve;
        private bool m_isValid;

        /// <summary>
        /// Maps the element's symbol coordinates to instance coordinates: face curves are carried
        /// through it and probe data through its inverse.
        /// </summary>
        private Transform m_xFormElem;

        /// <summary>
        /// Needs at least two pairs whose points are far enough apart for Line.CreateBound; the
        /// transform comes from the first pair's element.
        /// </summary>
        public SectionElement(Document revitDoc,
                              ElbenorPair<Element, XYZ>[] axisBounds)
        {
            m_revitDocument = revitDoc;
            m_axisBounds = axisBounds;
            m_deformedCode = DistortionCode.None;
            m_curve = Line.CreateBound(axisBounds[0].Second, axisBounds[1].Second);
            m_isValid = false;
            var geoInst = axisBounds[0].First.get_Geometry(new Options());
            m_xFormElem = ElementGeometry.getSymbolToInstanceTransformation(geoInst);
        }

        /// <summary>
        /// Uses the analytical model curve of the element, and both end pairs refer to that same
        /// element.
        /// </summary>
        public SectionElement(Document revitDoc, Element elem)
        {
            m_revitDocument = revitDoc;
            m_deformedCode = DistortionCode.None;
            m_isValid = false;

            var aem = elem.GetAnalyticalModel();
            m_curve = aem.GetCurve();
            var pos = new ElbenorPair<Element, XYZ>[]
            {
                new ElbenorPair<Element, XYZ>(elem, m_curve.GetEndPoint(0)),
                new ElbenorPair<Element, XYZ>(elem, m_curve.GetEndPoint(1))
            };
            m_axisBounds = pos;
            var geoInst = elem.get_Geometry(new Options());
            m_xFormElem = ElementGeometry.getSymbolToInstanceTransformation(geoInst);
        }

        /// <summary>
        /// Fixes the unit direction from end 0 to end 1 and marks the section valid, which switches
        /// seccionBbox to its caching branch.
        /// </summary>
        public void initialize()
        {
            //Set the direction of the generatrix of the section
            m_direction = (m_curve.GetEndPoint(1) - m_curve.GetEndPoint(0)).Normalize();
            m_sPoint = m_curve.GetEndPoint(0);
            m_rvtFace = null;
            m_deformedCode = DistortionCode.None;
            m_isValid = true;
        }

        public bool IsValid { get { return m_isValid; } }

        /// <summary>
        /// Returns the section face and its UV bounds; before initialize it builds the face
        /// straight from the projected points, afterwards through mapSection2Face.
        /// </summary>
        public ElbenorPair<Face, BoundingBoxUV> seccionBbox()
        {
            //Check if it has been calculated
            if (m_rvtFace != null)
            {
                return m_rvtFace;
            }

            var p = m_curve.GetEndPoint(0);
            // Before initialize m_direction is null, so the direction is taken from the curve's
            // end points.
            var dir = m_direction ?? (m_curve.GetEndPoint(1) - m_curve.GetEndPoint(0)).Normalize();

            var prfCurves = getProfileFaceCurves(p, dir);

            var projPlane = Plane.CreateByNormalAndOrigin(dir, p);

            if (!m_isValid)
            {
                var newSection = GeomFunc.orthoProjectIntoPlane(prfCurves, projPlane);
                newSection = organizePoints(newSection);
                var newFace = GeomFunc.createFace(newSection);
                var bboxUV = newFace.GetBoundingBox();

                return new ElbenorPair<Face, BoundingBoxUV>(newFace, bboxUV);
            }
            else
            {
                // mapSection2Face stores the result in m_rvtFace; it is read here and cleared at
                // once, so a later call does not find it cached.
                mapSection2Face(projPlane, prfCurves);
                var data = m_rvtFace;

                resetFaces();

                return data;
            }
        }

        /// <summary>
        /// Searches with the reversed axis direction, unlike seccionBbox, and projects each curve
        /// separately onto the plane through the start point normal to the axis.
        /// </summary>
        private List<Curve> calculateReferenceCurves(out Plane projectionPlane)
        {
            // Fills start point and direction when initialize has not run, but leaves m_isValid
            // unchanged.
            if (m_sPoint == null || m_direction == null)
            {
                m_direction = (m_curve.GetEndPoint(1) - m_curve.GetEndPoint(0)).Normalize();
                m_sPoint = m_curve.GetEndPoint(0);
            }
            var refCurves = getProfileFaceCurves(m_sPoint, m_direction * -1);

            var projPlane = Plane.CreateByNormalAndOrigin(m_direction, m_sPoint);
            var prfCurves = new List<Curve>();
            foreach ( var curv in refCurves)
            {
                prfCurves.Add(CurveGeometryHelper.orthoProjectIntoPlane(curv, projPlane));
            }
            projectionPlane = projPlane;
            return prfCurves;
        }

        /// <summary>
        /// Picks the dialog by how far the transform moves the origin: less than 25 model length
        /// units gives the warning dialog, anything else the error dialog.
        /// </summary>
        private Transform showTransformDialog(Transform localXform)
        {
            double maxDist = 25.0;
            if (Utils.Math.isLess(localXform.Origin.GetLength(), maxDist))
            {
                return showTransformDialogWarning(localXform);
            }
            else
            {
                return showTransformDialogError(localXform);
            }
        }

        /// <summary>
        /// Yes applies the transform, No replaces it with the identity and Cancel returns null; any
        /// other result falls through and keeps the transform.
        /// </summary>
        private Transform showTransformDialogWarning(Transform localXform)
        {
            string strX = localXform.BasisX.ToString();
            string strY = localXform.BasisY.ToString();
            string strZ = localXform.BasisZ.ToString();
            string strOrg = localXform.Origin.ToString();
            // The expandable section lists the three basis vectors and then the origin, one per
            // line.
            string exp = strX + "\n" +
                         strY + "\n" +
                         strZ + "\n" +
                         strOrg;

            TaskDialog taskXform = new TaskDialog("Xform");
            taskXform.Id = "ID_Xform_TaskDialog";
            taskXform.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
            taskXform.Title = "Xform";
            taskXform.TitleAutoPrefix = true;
            taskXform.AllowCancellation = true;
            taskXform.MainInstruction = "Non Matching Geometry!!";
            taskXform.MainContent = "\nThere exist some geometric discrepancies between the Model in Revit and the one exported to BrareRio.\nDo you want to transform the Reinforcement?";
            taskXform.ExpandedContent = exp;
            taskXform.VerificationText = "Repeat for all";
            taskXform.CommonButtons = TaskDialogCommonButtons.Yes |
                                      TaskDialogCommonButtons.No |
                                      TaskDialogCommonButtons.Cancel;
            taskXform.DefaultButton = TaskDialogResult.Yes;

            var result = taskXform.Show();

            switch (result)
            {
                case TaskDialogResult.Yes:
                    {
                        return localXform;
                    }
                case TaskDialogResult.No:
                    {
                        return Transform.Identity;
                    }
                case TaskDialogResult.Cancel:
                    {
                        return null;
                    }
            }
            return localXform;
        }

        /// <summary>
        /// OK and Cancel both return null so no transform is applied; Retry shows the same dialog
        /// again recursively until another button is chosen.
        /// </summary>
        private Transform showTransformDialogError(Transform localXform)
        {
            string strX = localXform.BasisX.ToString();
            string strY = localXform.BasisY.ToString();
            string strZ = localXform.BasisZ.ToString();
            string strOrg = localXform.Origin.ToString();
            string exp = strX + "\n" +
                         strY + "\n" +
                         strZ + "\n" +
                         strOrg;

            TaskDialog taskXform = new TaskDialog("Xform");
            taskXform.Id = "ID_Xform_TaskDialog";
            taskXform.MainIcon = TaskDialogIcon.TaskDialogIconError;
            taskXform.Title = "Xform";
            taskXform.TitleAutoPrefix = true;
            taskXform.AllowCancellation = true;
            taskXform.MainInstruction = "Non Matching Geometry!!";
            taskXform.MainContent = "\nThe geometry of the Model in Revit is too distinct to the one exported to BrareRio.\nThe Reinforcement shouldn't be created.";
            taskXform.ExpandedContent = exp;
            taskXform.CommonButtons = TaskDialogCommonButtons.Ok |
                                      TaskDialogCommonButtons.Retry |
                                      TaskDialogCommonButtons.Cancel;
            taskXform.DefaultButton = TaskDialogResult.Ok;

            var result = taskXform.Show();

            switch (result)
            {
                case TaskDialogResult.Retry:
                    {
                        return showTransformDialogError(localXform);
                    }
                case TaskDialogResult.Ok:
                    {
                        return null;
                    }
                case TaskDialogResult.Cancel:
                    {
                        return null;
                    }
            }

            return localXform;
        }

        /// <summary>
        /// Returns null when no probed face is found; otherwise the largest edge loop of that face
        /// in instance coordinates, joined end to end within a tolerance of 1e-09.
        /// </summary>
        public IList<Curve> getProfileFaceCurves(XYZ origin, XYZ searchDir = null)
        {
            if (searchDir == null)
            {
                searchDir = m_direction;
            }

            var famInst = m_axisBounds[0].First;
            // The bounding box is taken in the active view, so its centre, the probe's start,
            // depends on that view.
            var bboxInst = famInst.get_BoundingBox(m_revitDocument.ActiveView);
            var cgInst = GeomFunc.calculateBboxCG(bboxInst);

            //logic to find the face that intersects the point and is in the direction of the normal
            var testFaces = findIntersectFaces(searchDir, cgInst);
            // Among all faces the probe crosses, the one whose centre lies nearest the given
            // origin is chosen.
            var intersectFace = findClosestFace(testFaces, origin);

            if (intersectFace == null)
            {
                Debug.rvt_assert(false, "The intersecting face was not found!!");
                return null;
            }

            var faceCrvs = getFaceCurves(intersectFace);
            // Face curves come from symbol-space geometry, so they are moved into instance
            // coordinates before use.
            faceCrvs = GeomFunc.XformCurves(faceCrvs, m_xFormElem);

            faceCrvs = CurveGeometryHelper.makeContiguous(faceCrvs, 1e-09);
            var polyPts = CurveGeometryHelper.toPolygon(faceCrvs);
            var facePlane = Plane.CreateByNormalAndOrigin(GeometryHelper.calculateSurfaceNormal(polyPts), polyPts.First());

            var usedOrigin = origin;
            usedOrigin = GeometryHelper.orthoProjectIntoPlane(facePlane, usedOrigin);

            return faceCrvs;
        }

        /// <summary>
        /// Assumes the element in m_axisBounds[0] is a FamilyInstance; its original geometry is
        /// scanned face by face.
        /// </summary>
        private List<Face> findIntersectFaces(XYZ searchDir, XYZ origin)
        {
            var famInst = m_axisBounds[0].First;
            var opt = new Options();
            var geoInst = famInst as FamilyInstance;

            var originalGeometry = geoInst.GetOriginalGeometry(opt);
            var collector = new FaceCollector();
            collector.setConvertFromSymbolToInstanceCoordinates(true);
            var geometryObjs = collector.collectGeometryObjects(originalGeometry);

            // The start point goes through the inverse transform so the probe lies in the same
            // frame as the faces it is tested against.
            origin = m_xFormElem.Inverse.OfPoint(origin);
            // Clearing the origin of a copy makes OfPoint act on the direction as a pure rotation,
            // with no translation added.
            var xFormInv = new Transform(m_xFormElem);
            xFormInv.Origin = new XYZ();
            searchDir = xFormInv.Inverse.OfPoint(searchDir);
            // The probe runs twice the axis length from the centre, so it reaches past faces at
            // either end of the member.
            var probe = Line.CreateBound(origin, origin + searchDir * m_curve.Length * 2);
            var testFaces = new List<Face>();
            foreach (var geomObj in geometryObjs)
            {
                var face = geomObj as Face;

                var result = face.Intersect(probe);

                // Any result other than Disjoint counts as a hit, so faces the probe only touches
                // are kept too.
                if (result != SetComparisonResult.Disjoint)
                {
                    testFaces.Add(face);
                }
            }

            return testFaces;
        }

        //This function returns the face whose centre is at the minimum distance to the test point
        private Face findClosestFace(List<Face> testFaces, XYZ testPt)
        {
            // Starting at infinity lets the first face always win the first comparison; an empty
            // list returns null, and on ties the earlier face stays.
            double dist = double.PositiveInfinity;
            Face closestFace = null;
            foreach (var face in testFaces)
            {
                var evFace = face.Evaluate(GeomFunc.calculateFaceCG(face));
                var tDist = evFace.DistanceTo(testPt);
                if (tDist < dist)
                {
                    dist = tDist;
                    closestFace = face;
                }
            }

            return closestFace;
        }

        private IList<Curve> getFaceCurves(Face tFace)
        {
            var edges = tFace.EdgeLoops;
            IList<IList<Curve>> edgeCurves = new List<IList<Curve>>();
            // Each edge loop becomes a curve list; loops that makeContiguous rejects with null are
            // dropped, and the list kept is the edges in the order they were read.
            foreach (var elem in edges)
            {
                IList<Curve> edge = new List<Curve>();
                foreach (Edge crv in elem as EdgeArray)
                {
                    edge.Add(crv.AsCurve());
                }
                var crNew = CurveGeometryHelper.makeContiguous(edge, 1e-09);
                if (crNew != null)
                {
                    edgeCurves.Add(edge);
                }
            }
            var largestLoop = GeomFunc.ToCurveArrayArray(edgeCurves);
            // Only the loop with the largest area is returned, so any inner loops of the face play
            // no part in the profile.
            var curveArray = GeometryHelper.determineLargestAreaLoop(largestLoop);
            return GeomFunc.curveArray2curveSet(curveArray);
        }

        /// <summary>
        /// Zeroes every component whose magnitude is at or below tol, e.g. (0.0004, 2.5, -0.002)
        /// with tol 0.001 becomes (0, 2.5, -0.002).
        /// </summary>
        private XYZ removeSmallValues(XYZ vector, double tol = 0.001)
        {
            var pts = new Double[] { 0, 0, 0 };
            if (Math.Abs(vector.X) > tol)
            {
                pts[0] = vector.X;
            }

            if (Math.Abs(vector.Y) > tol)
            {
                pts[1] = vector.Y;
            }

            if (Math.Abs(vector.Z) > tol)
            {
                pts[2] = vector.Z;
            }

            return new XYZ(pts[0], pts[1], pts[2]);
        }

        /// <summary>
        /// Projects the profile onto the plane, reorders it from its minimum corner, builds the
        /// face from the closed point loop and caches it with its UV box.
        /// </summary>
        private void mapSection2Face(Plane projectionPlane, IList<Curve> prfCurves)
        {
            var newSection = GeomFunc.orthoProjectIntoPlane(prfCurves, projectionPlane);
            newSection = organizePoints(newSection);
            var xNorm = GeometryHelper.calculateSurfaceNormal(newSection);

            var curvSet = GeomFunc.xyzSet2curveSet(newSection);
            var newFace = GeomFunc.createFace(curvSet);
            var bboxUV = newFace.GetBoundingBox();

            m_rvtFace = new ElbenorPair<Face, BoundingBoxUV>(newFace, bboxUV);
        }

        /// <summary>
        /// Scales by 0.3048 to the fourth power, turning a value in ft⁴ into m⁴; 1 ft⁴ gives about
        /// 0.00863 m⁴.
        /// </summary>
        private double ft4toM4(double val)
        {
            return Math.Pow(0.3048, 4) * val;
        }

        //This function returns an organized loop of points based on bounding box.
        //If 0,0 is min and 4,4 is max, it builds a loop to try to match it
        private IList<XYZ> organizePoints(IList<XYZ> basePoints)
        {
            IList<XYZ> returnPts = new List<XYZ>();
            // An empty input gives an empty loop, so no bounding box is formed from no points.
            if (basePoints.Count == 0)
            {
                return returnPts;
            }
            IList<XYZ> pts = new List<XYZ>(basePoints);
            // A repeated closing point is removed first so it is not counted twice when the start
            // point is chosen and the loop is closed again.
            if (pts.First().IsAlmostEqualTo(pts.Last()))
            {
                pts.RemoveAt(pts.Count - 1);
            }
            var bbox = new Outline(pts.First(), pts.First());

            for (int i = 1; i < pts.Count; ++i)
            {
                bbox.AddPoint(pts[i]);
            }
            var minPt = bbox.MinimumPoint;

            // The start is the point nearest the box's minimum corner; on ties the earlier point
            // wins. Example: (4,4),(0,4),(0,0),(4,0),(4,4) drops the last point, starts at index 2
            // and returns (0,0),(4,0),(4,4),(0,4),(0,0), with the original winding kept.
            double minDist = pts.First().DistanceTo(minPt);
            int startIdx = 0;
            for (int i = 1; i < pts.Count; ++i)
            {
                double tDist = pts[i].DistanceTo(minPt);
                if (tDist < minDist)
                {
                    minDist = tDist;
                    startIdx = i;
                }
            }

            for (int i = startIdx; i < pts.Count; ++i)
            {
                returnPts.Add(pts[i]);
            }
            for (int i = 0; i < startIdx; ++i)
            {
                returnPts.Add(pts[i]);
            }

            //Ensure that the polygon is closed
            returnPts.Add(returnPts.First());
            return returnPts;
        }

        //This method uses the plane of the main axis as a plane and tries to create a bounding box
        private BoxDefinition findBoxEdges_normal(Plane rPlane,
                                                  IList<Curve> prfCurves,
                                                  double cover,
                                                  double barDiam)
        {
            // Works from the model-space bounding box of the curves: yVar differs from the minimum
            // corner only in Z, zVar only in X and Y.
            BoxDefinition bbox;
            bbox = new BoxDefinition();
            var bboxNew = GeomFunc.createBoudingBox(prfCurves);
            var origin = new XYZ(bboxNew[0][0], bboxNew[0][1], bboxNew[0][2]);

            //Difference in X
            var xVar = new XYZ(bboxNew[0][0], bboxNew[0][1], bboxNew[0][2]);
            var yVar = new XYZ(bboxNew[0][0], bboxNew[0][1], bboxNew[1][2]);
            var zVar = new XYZ(bboxNew[1][0], bboxNew[1][1], bboxNew[0][2]);

            origin = GeometryHelper.orthoProjectIntoPlane(rPlane, origin);
            yVar = GeometryHelper.orthoProjectIntoPlane(rPlane, yVar);
            zVar = GeometryHelper.orthoProjectIntoPlane(rPlane, zVar);

            // Each edge is shortened by twice the cover and lengthened by one bar diameter; a 0.5
            // extent with cover 0.05 and diameter 0.02 gives 0.42.
            bbox.xVector = (zVar - origin).Normalize() * (origin.DistanceTo(zVar) - 2 * cover + barDiam);
            bbox.yVector = (yVar - origin).Normalize() * (origin.DistanceTo(yVar) - 2 * cover + barDiam);
            bbox.origin = GeomFunc.OffsetPoint(origin, (bbox.xVector + bbox.yVector), System.Math.Sqrt(2) * (cover - barDiam * 0.5));
            // The origin is moved to the far corner and the vectors are then reversed, so the box
            // is a corner plus two edges pointing back across it.
            bbox.origin = (bbox.origin + bbox.xVector + bbox.yVector);

            //make vectors to point inwards
            bbox.xVector = bbox.xVector.Negate();
            bbox.yVector = bbox.yVector.Negate();
            return bbox;
        }

        /// <summary>
        /// Works from the face's UV box: the corner at (Umax, Vmin) is the reference, and its
        /// neighbours at Max and Min give the two edge directions once projected onto the plane.
        /// </summary>
        private BoxDefinition findBoxEdges(Plane rPlane,
                                           IList<Curve> prfCurves,
                                           double cover,
                                           double barDiam)
        {
            BoxDefinition bbox;
            bbox = new BoxDefinition();
            var face = GeomFunc.createFace(prfCurves);
            var bboxUV = face.GetBoundingBox();
            var uv1 = new UV(bboxUV.Max.U, bboxUV.Min.V);
            var pt2D1 = face.Evaluate(bboxUV.Max);
            var pt2D2 = face.Evaluate(bboxUV.Min);
            var xz = face.Evaluate(uv1);

            var projPt1 = GeometryHelper.orthoProjectIntoPlane(rPlane, pt2D2);
            var projPt2 = GeometryHelper.orthoProjectIntoPlane(rPlane, pt2D1);
            var projXZ = GeometryHelper.orthoProjectIntoPlane(rPlane, xz);

            // Each edge is its projected extent minus twice the cover; a 0.5 by 0.3 section with
            // cover 0.04 gives edges of 0.42 and 0.22.
            bbox.xVector = (projPt2 - projXZ).Normalize() * (projXZ.DistanceTo(projPt2) - 2 * cover);
            bbox.yVector = (projPt1 - projXZ).Normalize() * (projXZ.DistanceTo(projPt1) - 2 * cover);
            bbox.origin = projXZ;

            // The origin is pushed in by the cover along both edges and then moved across both
            // vectors, ending one cover inside the far corner: 0.46 and 0.26 from the reference in
            // the example.
            bbox.origin = GeomFunc.OffsetPoint(bbox.origin, bbox.xVector.Normalize(), cover);

            bbox.origin = GeomFunc.OffsetPoint(bbox.origin, bbox.yVector.Normalize(), cover);
            bbox.origin = (bbox.origin + bbox.xVector + bbox.yVector);

            //make vectors to point inwards
            bbox.xVector = bbox.xVector.Negate();
            bbox.yVector = bbox.yVector.Negate();
            return bbox;
        }

        public void resetFaces()
        {
            m_rvtFace = null;
        }

        /// <summary>
        /// Returns the identity for None without a dialog. It can return null when the dialog is
        /// cancelled, so callers must check for it.
        /// </summary>
        public Transform calculateSectionXform(MatchType mtType, bool showDialog = false)
        {
            if (mtType == MatchType.None)
            {
                return Transform.Identity;
            }
            var refCurvesPlane = calculateReferenceCurves(out var projPlane);
            // The reference polygon already lies in the plane through the axis start normal to the
            // axis; each step below transforms it, so later steps act on the moved polygon.
            var refPoly = CurveGeometryHelper.toPolygon(refCurvesPlane);

            var returnXform = Transform.Identity;
            bool hasXform = false;

            {
                var refNormal = GeometryHelper.calculateSurfaceNormal(refPoly);
                //Match RT
                if ((mtType & MatchType.RT) == MatchType.RT)
                {
                    var opt = new Options();
                    opt.ComputeReferences = true;
                    var tmpSym = m_axisBounds[0].First;
                    var tmpInst = tmpSym.get_Geometry(opt);

                    // The instance transform is read again here so its basis vectors can be
                    // compared with the polygon's normal.
                    var tmpXform = ElementGeometry.getSymbolToInstanceTransformation(tmpInst);

                    {
                        if ((mtType & AxisRotationFlag) == AxisRotationFlag)
                        {
                            var originProj = GeometryHelper.calculateCenterOfGravityOfPolygon(refPoly);
                            var searchDir = XYZ.BasisZ;
                            // The instance Z axis is projected into the polygon's plane; when it
                            // is parallel to the normal the projection has zero length and this
                            // rotation is skipped.
                            var distZ = GeometryHelper.orthoProjectIntoPlane(Plane.CreateByNormalAndOrigin(refNormal, XYZ.Zero), tmpXform.BasisZ).Normalize();

                            if (!distZ.IsZeroLength() && !GeometryHelper.isParallel(searchDir, distZ))
                            {
                                var vRot = distZ.CrossProduct(searchDir);
                                double dsniff = 1;
                                // Flips the rotation axis when the cross product points against
                                // the normal, so the positive angle turns in the intended sense.
                                if (GeomFunc.IsOppositeDirection(vRot, refNormal))
                                    dsniff = -1;
                                var au = distZ.AngleTo(searchDir);
                                var xTmp = Transform.CreateRotationAtPoint(refNormal * dsniff, au, originProj);
                                var rot2 = xTmp.OfVector(searchDir);
                                // If rotating global Z by the angle does not line it up with the
                                // projected Z, the angle to negative Z is used instead.
                                if (!GeometryHelper.isParallel(rot2, distZ))
                                {
                                    au = distZ.AngleTo(searchDir.Negate());
                                    xTmp = Transform.CreateRotationAtPoint(refNormal * dsniff, au, originProj);
                                }
                                // Revit's Multiply applies its argument first, so each new step
                                // acts after the steps already collected.
                                returnXform = xTmp.Multiply(returnXform);

                                //Need To redo polygon
                                hasXform = true;
                                refPoly = GeomFunc.XformSetXYZ(refPoly,xTmp);
                            }
                        }
                    }

                    if ((mtType & MatchType.RT) == MatchType.RT)
                    {
                        // Same scheme for the instance X axis: the rotation axis is the normal
                        // crossed with projected X, the pivot is the polygon's centroid, and the
                        // angle to the negated vector is the fallback.
                        var distX = GeometryHelper.orthoProjectIntoPlane(Plane.CreateByNormalAndOrigin(refNormal, XYZ.Zero), tmpXform.BasisX).Normalize();

                        if (!distX.IsZeroLength() && !GeometryHelper.isParallel(distX, refNormal))
                        {
                            var originProj = GeometryHelper.calculateCenterOfGravityOfPolygon(refPoly);
                            
                            var au = refNormal.AngleTo(distX);
                            var xTmp = Transform.CreateRotationAtPoint(refNormal.CrossProduct(distX), au, originProj);
                            var rot2 = xTmp.OfVector(distX);
                            if (!GeometryHelper.isParallel(rot2, refNormal))
                            {
                                au = refNormal.AngleTo(distX.Negate());
                                xTmp = Transform.CreateRotationAtPoint(refNormal.CrossProduct(distX), au, originProj);
                            }
                            returnXform = xTmp.Multiply(returnXform);

                            //Need To redo polygon
                            hasXform = true;
                            refPoly = GeomFunc.XformSetXYZ(refPoly,xTmp);
                        }
                    }
                }

                // A rotation can lift the polygon out of the axis plane, so the projection bit
                // puts it back before the centroid is taken.
                if ((mtType & ProjectFlag) == ProjectFlag)
                {
                    refPoly = GeomFunc.orthoProjectIntoPlane(refPoly, projPlane);
                }

                if ((mtType & MatchType.XYZ) == MatchType.XYZ)
                {
                    // The translation equals the polygon's centroid with tiny components zeroed,
                    // and it is only added when the centroid lies farther from the origin than
                    // GeomFunc_MinTol.
                    var xyzCoG = GeometryHelper.calculateCenterOfGravityOfPolygon(refPoly);
                    var trXform = Transform.CreateTranslation(removeSmallValues(xyzCoG, 0.001));
                    if (xyzCoG.GetLength() > GeomFunc.GeomFunc_MinTol)
                    {
                        returnXform = trXform.Multiply(returnXform);
                        hasXform = true;
                    }
                }
            }

            // The dialog appears only when some step changed the transform; an identity result
            // never asks the user.
            if (showDialog & hasXform)
            {
                returnXform = showTransformDialog(returnXform);
            }
            return returnXform;
        }

        /// <summary>
        /// A box given by one corner and two edge vectors that point from that corner across the
        /// section.
        /// </summary>
        private struct BoxDefinition
        {
            public XYZ origin;
            public XYZ xVector;
            public XYZ yVector;
        };
    }
}
