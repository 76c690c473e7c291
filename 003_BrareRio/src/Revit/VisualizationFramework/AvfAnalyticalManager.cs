using System;
using System.Collections.Generic;
using System.Linq;

using BrareRio.Utils;
using BrareRio.DBUtils;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

namespace BrareRio.Revit.VisualizationFramework
{
    public class AvfAnalyticalManager : AvfManager
    {
        public AvfAnalyticalManager(Document revitDoc, int nDim = 1)
            : base(revitDoc, nDim)
        {
        }
        public AvfAnalyticalManager(SpatialFieldManager sfm)
            : base(sfm)
        {
        }

        public AvfAnalyticalManager(Document revitDoc, int nDim, View otherView)
            : base(revitDoc, nDim, otherView)
        {
        }

        public AvfAnalyticalManager(AvfManager other)
            : base(other)
        {
        }
        //===================PUBLIC METHODS========================
        /*
        * Create the default display styles
        **/
        public void createDefaultDisplayStyles()
        {
            // The display style for each hinge condition is created for its side effect. The
            // returned style is not used.
            foreach (HingeCondition hingeCond in Enum.GetValues(typeof(HingeCondition)))
            {
                AnalysisDisplayStyle curveDispStyle = GetDisplayStyle(hingeCond);
            }

            AnalysisDisplayStyle analysisDisplayStyle1 = GetDisplayStyle("ELBENOR_Curve_" + DisplayType.ColoredSurface.ToString(), DisplayType.ColoredSurface, 0, 99);
            AnalysisDisplayStyle analysisDisplayStyle2 = GetDisplayStyle("ELBENOR_Surface_" + DisplayType.ColoredSurface.ToString(), DisplayType.ColoredSurface, 0, 99);
        }

        /*
        * https://help.autodesk.com/view/RVT/2019/ENU/?guid=GUID-75ADEC8E-7A2B-4FC3-A221-73E5B7E9E2A5
        * This method is used to create a spatial field out of a curve element.
        * As Spatial Field only operates on faces and not on curves, the curve is extruded via createFacesOnPath to generate a face out of the curve.
        * The respository of method works as follows:
        *  1. Registering a schema on the SpatialFieldManager via the method "getSchemaIndex"
        *  2. Registering a schema-specific display style via the method "GetDisplayStyle"
        *  3. Generate point sources for each of the primitive curve segments. For elements like Circles and Ellipse, the points on each primitive need to be predefined accordingly.
        *  4. Assign result values to the points
        **/
        public bool createInSpatialField(Curve tCurve, HingeCondition bc)
        {
            AnalysisDisplayStyle analysisDisplayStyle = GetDisplayStyle(bc);
            // The schema name carries the configuration, so curves with a hinge condition are
            // registered separately from plain curves, which use "ELBENOR_Curve".
            int schemaId = resultsSchemaIndex("ELBENOR_Curve_" + getConfiguration(bc), analysisDisplayStyle.Id);

            List<Face> curveFaces = createHingeConditionGeometry(bc, tCurve);
            if (curveFaces == null)
            {
                return false;
            }

            bool res = true;
            // Using &= instead of && keeps every face processed even after one returns false.
            curveFaces.ForEach(fc => res &= createConstantSurface(fc, schemaId, 10, 0.0));

            return res;
        }

        public bool createInSpatialField(Curve tCurve)
        {
            // Plain curves use the default green style, and their faces are sampled on a 2 by 2
            // grid.
            AnalysisDisplayStyle analysisDisplayStyle = GetDisplayStyle("ELBENOR_Curve_" + DisplayType.ColoredSurface.ToString(), DisplayType.ColoredSurface, 0, 99);

            // create schema index
            int schemaId = resultsSchemaIndex("ELBENOR_Curve", analysisDisplayStyle.Id);

            Transform a = tCurve.ComputeDerivatives(0, true);

            XYZ normalDev;

            // A zero determinant means the derivative frame is degenerate, as on a straight line
            // whose second derivative is zero. A world axis not parallel to the tangent is then
            // used as the reference direction.
            if (BrareRio.Utils.Math.isEqual(a.Determinant, 0))
            {
                normalDev = (XYZ.BasisZ.isParallel(a.BasisX.Normalize())) ? XYZ.BasisY : XYZ.BasisZ;
                // The cross product with the tangent makes the sweep normal perpendicular to the
                // curve, so the square profile stands across the path.
                normalDev = normalDev.CrossProduct(a.BasisX).Normalize();
            }
            else
            {
                normalDev = a.BasisZ.Normalize();
            }

            List<Face> curveFaces = createFacesOnPath(new List<Curve> { tCurve }, normalDev, 1);
            if (curveFaces == null)
            {
                return false;
            }

            bool res = true;

            foreach (Face face in curveFaces)
            {
                res &= createConstantSurface(face, schemaId, 2, 0.0);
            }

            return res;
        }

        public bool createInSpatialField(Face tFace, Color nColor = null)
        {
            // Surfaces share one schema, "ELBENOR_Surfaces", whatever colour is passed.
            AnalysisDisplayStyle analysisDisplayStyle = GetDisplayStyle(nColor, "ELBENOR_Surface_" + DisplayType.ColoredSurface.ToString(), DisplayType.ColoredSurface, 0, 99);

            // create schema index
            int schemaId = resultsSchemaIndex("ELBENOR_Surfaces", analysisDisplayStyle.Id);

            return createConstantSurface(tFace, schemaId, 10, 0.0);
        }

        /*
        * Create a analysis display style for use with the sample spatial field managers
        **/
        protected override AnalysisDisplayStyle GetDisplayStyle(string dispName, DisplayType dispType, int trans = 0, int colorCom = 99)
        {
            Color nColor = new Color(0, 255, 0);
            // The trans and colorCom arguments are ignored here. Every style is built with the
            // same green and the same fixed settings.
            return CreatedisplayStyle(dispName, dispType, nColor, nColor, 10, false, false, 0, false, "BrareRio_Display", AnalysisDisplayStyleColorSettingsType.SolidColorRanges);
        }

        protected AnalysisDisplayStyle GetDisplayStyle(Color nColor,string dispName, DisplayType dispType, int trans = 0, int colorCom = 99)
        {
            // A null colour falls back to the default green style.
            if (nColor == null)
            {
                return GetDisplayStyle(dispName, dispType, trans, colorCom);
            }

            return CreatedisplayStyle(dispName, dispType, nColor, nColor, 10, false, false, 0, false, "BrareRio_Display", AnalysisDisplayStyleColorSettingsType.SolidColorRanges);
        }

        AnalysisDisplayStyle GetDisplayStyle(HingeCondition bc)
        {
            DisplayType dispType = DisplayType.ColoredSurface;
            Color nColor = getPredefinedColor(bc);

            // create a new display style
            string dispName = "ELBENOR_Curve_" + getConfiguration(bc) + "_" + DisplayType.ColoredSurface.ToString();
            return CreatedisplayStyle(dispName, dispType, nColor, nColor, 10, false, false, 0, false, "BrareRio_Display", AnalysisDisplayStyleColorSettingsType.SolidColorRanges);
        }

        /*
        * These methods create the geometry depending on the given hinge conditions
        */
        private string getConfiguration(HingeCondition bc)
        {
            return "HingeConditions";
        }

        private Color getPredefinedColor(HingeCondition bc)
        {
            return new Color(0, 255, 0);
        }
        /* 
        * This method creates the solid/2D geometry from a given curve element for analytical purposes.
        * As to Autodesk Development Team you need to generate faces to use Spatial Fields, thus all the curves are "thickened" by extruding it.
        * This method currently also includes a possibility to create a curve out of a number of given curves. Currently not used, as it is the irtenion to generate every element itself to have more flexiblity for the user.
        */
        private List<Face> createHingeConditionGeometry(HingeCondition bc, Curve tCurve)
        {
            // For a straight curve the world axis picked here is projected perpendicular to the
            // tangent, so on a horizontal curve it stays that world axis.
            Transform a = tCurve.ComputeDerivatives(0, true);

            XYZ normalDev;

            if (BrareRio.Utils.Math.isEqual(a.Determinant, 0))
            {
                normalDev = (XYZ.BasisZ.isParallel(a.BasisX.Normalize())) ? XYZ.BasisY : XYZ.BasisZ;
                normalDev = a.BasisX.Normalize().CrossProduct(normalDev.CrossProduct(a.BasisX.Normalize())).Normalize();
            }
            else
            {
                normalDev = a.BasisZ.Normalize();
            }

            List<Face> curveFaces;

            // Rigid is swept as a square, Hinged as a round tube, and Bearing or any other value
            // as a triangle.
            switch (bc)
            {
                case HingeCondition.Rigid:

                    curveFaces = createFacesOnPath(new List<Curve> { tCurve }, normalDev, 1);
                    break;

                case HingeCondition.Hinged:

                    curveFaces = createThickPath(new List<Curve>(1) { tCurve }, normalDev, 1);

                    return curveFaces;

                case HingeCondition.Bearing:
                default:
                    curveFaces = createTriangularFaceOnPath(new List<Curve>(1) { tCurve }, normalDev, 1);
                    break;
            }

            return curveFaces;
        }

        /*
        * Custom implementation of the createDisplaySettings method; the method itself is from the base class AvfManager
        */
        protected override AnalysisDisplayColoredSurfaceSettings createDisplaySettings(Color gridColor, bool gridLines, int lineWeight, bool contourLines)
        {
            // Only the grid and contour settings are taken from the arguments.
            AnalysisDisplayColoredSurfaceSettings tmpDisplaySettings = new AnalysisDisplayColoredSurfaceSettings();
            tmpDisplaySettings.ShowGridLines = gridLines;
            tmpDisplaySettings.ShowContourLines = contourLines;
            tmpDisplaySettings.GridColor = gridColor;
            tmpDisplaySettings.GridLineWeight = lineWeight;

            return tmpDisplaySettings;
        }

        /* This method is used to create a Spatial Primitive on a given face.
        * It keeps track of the number of points, which need to be defined on each primitve to apply the chosen schema.
        **/
        private bool createConstantSurface(Face tFace, int schemaId, int nMesh, double val)
        {
            List<UV> uvVertex = new List<UV>();
            List<double> dblVertex = new List<double>();

            faceDiscretePoints(tFace, nMesh, val, ref uvVertex, ref dblVertex);
            // Thin or narrow faces can leave every grid sample outside the face. Edge tessellation
            // points are then used, so the primitive still gets values.
            if (uvVertex.Count == 0)
            {
                facePointsAlongEdge(tFace, nMesh, val, ref uvVertex, ref dblVertex);
            }
            assignValuesToFace(schemaId, tFace, uvVertex, dblVertex);

            // This always returns true, so callers' results only reflect that every face was
            // processed.
            return true;
        }
        /*
        * This method is used to assign the values to a given face
        **/
        private void assignValuesToFace(int schemaId, Face face, List<UV> points, List<double> values)
        {
            int facePrimitive = 0;
            // Faces taken from solids built in memory have no reference, so they are added as
            // geometry with an identity transform. Faces of model elements are added through their
            // reference.
            if (face.Reference == null)
            {
                facePrimitive = m_sFieldManager.AddSpatialFieldPrimitive(face, Transform.Identity);
            }
            else
            {
                facePrimitive = m_sFieldManager.AddSpatialFieldPrimitive(face.Reference);
            }

            assignValuesToFace(schemaId, facePrimitive, points, values);
        }

        private void assignValuesToFace(int schemaId, int facePrimitive, List<UV> points, List<double> values)
        {
            List<ValueAtPoint> valList = new List<ValueAtPoint>();

            // Each point gets a one-element value list. The points and values lists must have the
            // same length and order, or the field update gets mismatched data.
            for (int i = 0; i < values.Count; i++)
            {
                List<double> val = new List<double>();
                val.Add(values[i]);
                valList.Add(new ValueAtPoint(val));
            }

            FieldDomainPointsByUV fdPoints = new FieldDomainPointsByUV(points);

            FieldValues fVals = new FieldValues(valList);

            m_sFieldManager.UpdateSpatialFieldPrimitive(facePrimitive, fdPoints, fVals, schemaId);
        }
        /*
        * These methods are used to return points on a selected face per primitive. They are predefined according to the mesh
        **/
        private void faceDiscretePoints(Face face, int nPts, double fac, ref List<UV> points, ref List<double> values)
        {
            BoundingBoxUV bbox = face.GetBoundingBox();
            // The grid is nPts by nPts, starting at Min and never reaching Max. For example, a U
            // range of 0 to 5 with nPts 10 gives a step of 0.5 and samples from 0 to 4.5.
            double uInc = (bbox.Max.U - bbox.Min.U) / nPts;
            double vInc = (bbox.Max.V - bbox.Min.V) / nPts;
            for (int ii = 0; ii < nPts; ii++)
            {
                for (int jj = 0; jj < nPts; jj++)
                {
                    double uCoord = bbox.Min.U + ii * uInc;
                    double vCoord = bbox.Min.V + jj * vInc;
                    UV uv = new UV(uCoord, vCoord);
                    if (face.IsInside(uv))
                    {
                        points.Add(uv);
                        // Each value is fac times the U coordinate, so with fac 0.0, as all
                        // callers here pass, every value is zero.
                        values.Add(fac * uCoord);
                    }
                }
            }
        }

        private void facePointsAlongEdge(Face tFace, int nMesh, double val,
            ref List<UV> points, ref List<double> values)
        {
            // Only the first edge loop is used, so holes in the face get no edge points.
            EdgeArray edgeArr = tFace.EdgeLoops[0];
            if (edgeArr == null)
            {
                return;
            }
            for (int edgeIdx = 0; edgeIdx < edgeArr.Size; edgeIdx++)
            {
                Edge tEdge = edgeArr[edgeIdx];
                IList<UV> uvPoints = tEdge.TessellateOnFace(tFace);
                if (uvPoints.Any())
                {
                    // Every edge point gets the same constant value. Consume forces the lazy
                    // sequence to be evaluated before it is appended.
                    IEnumerable<double> vals = new double[uvPoints.Count].Select(v => val);
                    vals.Consume();
                    points.AddRange(uvPoints);
                    values.AddRange(vals);
                }
            }
        }
        /*
        * These methods can be used to create different geometries like faces or solids for the geometry creation from curves.
        **/
        static Solid createSolidOnPath(IList<Curve> path, IList<Curve> profile)
        {
            // profileLoop holds the path and crvLoop holds the profile. The argument order matches
            // CreateSweptGeometry, which takes the path loop, the curve index, a parameter on that
            // curve, and the profile loops.
            CurveLoop crvLoop = CurveLoop.Create(profile);
            CurveLoop profileLoop = CurveLoop.Create(path);
            try
            {
                // The profile is built at the start point of the first curve, so the sweep is
                // located at that curve's start parameter.
                return GeometryCreationUtilities.CreateSweptGeometry(profileLoop, 0, path.First().GetEndParameter(0),
                                                                     new List<CurveLoop> { crvLoop });
            }
            catch (Exception e)
            {
                // On failure null is returned, and callers check for null before reading faces.
                Debug.rvt_assert(false, "Cannot create Solid on Path: " + e.Message);
                Application.Instance.logError("Cannot create Solid on Path: " + e.Message);
                return null;
            }
        }

        static Face thickenPath(IList<Curve> path, XYZ normal, double thickness, out Tuple<List<Curve>, List<Curve>> curves)
        {
            curves = null;
            List<Face> retFaces = createFacesOnPath(path, normal, thickness);
            // A single face is returned directly. When there are several, the first and last are
            // intersected, but null is still returned.
            if (retFaces.Count == 1)
            {
                return retFaces.First();
            }
            Curve intersecCrv;
            FaceIntersectionFaceResult res = retFaces.First().Intersect(retFaces.Last(), out intersecCrv);

            return null;
        }

        static List<Face> createThickPath(IList<Curve> path, XYZ normal, double thickness)
        {
            Curve firstPath = path.First();
            // The tangent is taken at the start of the first curve. wVector is perpendicular to
            // both the tangent and the normal, and together they span the profile plane.
            XYZ tanWorkPln = (firstPath is Line) ? (firstPath as Line).Direction :
                                                   firstPath.ComputeDerivatives(0, true).BasisX.Normalize();
            XYZ wVector = normal.CrossProduct(tanWorkPln).Normalize();

            XYZ pSt = firstPath.GetEndPoint(0);
            // These four points lie on a circle of diameter thickness around the start point. The
            // two arcs, through p2 and p3, close that circle.
            XYZ p1 = pSt + 0.5 * thickness * wVector;
            XYZ p2 = pSt + normal * 0.5 * thickness;
            XYZ p3 = pSt - normal * 0.5 * thickness;
            XYZ p4 = pSt - 0.5 * thickness * wVector;

            IList<Curve> profile = new List<Curve>()
            {
                Arc.Create(p1, p4, p2),
                Arc.Create(p4, p1, p3)
            };

            Solid retSolid = createSolidOnPath(path, profile);    
            if (retSolid == null)
            {
                return null;
            }
            List<Face> retFaces = getALLsolidFaces(retSolid);
            Debug.rvt_assert(retFaces.Count > 0, "Cannot generate face on given Path");

            return retFaces;
        }
        static List<Face> createTriangularFaceOnPath(IList<Curve> path, XYZ normal, double thickness)
        {
            Curve firstPath = path.First();
            XYZ tanWorkPln = (firstPath is Line) ? (firstPath as Line).Direction :
                                                   firstPath.ComputeDerivatives(0, true).BasisX.Normalize();
            XYZ wVector = normal.CrossProduct(tanWorkPln).Normalize();

            XYZ pSt = firstPath.GetEndPoint(0);
            XYZ p1 = pSt;
            // The triangle's apex lies on the curve. Its base lies one thickness below along the
            // negative normal and is one thickness wide.
            XYZ p2 = pSt - 0.5 * thickness * wVector - 1 * thickness * normal;
            XYZ p3 = pSt + 0.5 * thickness * wVector - 1 * thickness * normal;

            IList<Curve> profile = new List<Curve>()
            {
                Line.CreateBound(p1, p2),
                Line.CreateBound(p2, p3),
                Line.CreateBound(p3, p1)
            };

            Solid retSolid = createSolidOnPath(path, profile);
            if (retSolid == null)
            {
                return null;
            }
            List<Face> retFaces = getALLsolidFaces(retSolid);
            Debug.rvt_assert(retFaces.Count > 0, "Cannot generate face on given Path");

            return retFaces;
        }

        static List<Face> createFacesOnPath(IList<Curve> path, XYZ normal, double thickness)
        {
            Curve firstPath = path.First();
            XYZ tanWorkPln = (firstPath is Line) ? (firstPath as Line).Direction :
                                                   firstPath.ComputeDerivatives(0, true).BasisX.Normalize();
            XYZ wVector = normal.CrossProduct(tanWorkPln).Normalize();

            XYZ pSt = firstPath.GetEndPoint(0);
            // This builds a square of side thickness whose top edge is centred on the curve and
            // which hangs along the negative normal. With thickness 1, p1 is at +0.5 w, p2 at +0.5
            // w − n, p3 at −0.5 w − n, and p4 at −0.5 w.
            XYZ p1 = pSt + 0.5 * thickness * wVector;
            XYZ p2 = p1 - normal * thickness;
            XYZ p3 = p2 - thickness * wVector;
            XYZ p4 = pSt - 0.5 * thickness * wVector;

            IList<Curve> profile = new List<Curve>()
            {
                Line.CreateBound(p1, p2),
                Line.CreateBound(p2, p3),
                Line.CreateBound(p3, p4),
                Line.CreateBound(p4, p1)
            };

            Solid retSolid = createSolidOnPath(path, profile);
            if (retSolid == null)
            {
                return null;
            }
            List<Face> retFaces = getALLsolidFaces(retSolid);
            Debug.rvt_assert(retFaces.Count > 0, "Cannot generate face on given Path");

            return retFaces;
        }

        static Face thickenPath(IList<Curve> path, XYZ normal, double thickness)
        {
            List<Face> retFaces = createFacesOnPath(path, normal, thickness);
            // Only a result with exactly one face is returned. A null list or several faces gives
            // null.
            if (retFaces == null || retFaces.Count != 1)
            {
                return null;
            }

            return retFaces.First();
        }
        static List<Face> getALLsolidFaces(Solid tmpSolid)
        {
            List<Face> tmpFaces = new List<Face>();
            foreach (Face tmpFace in tmpSolid.Faces)
                tmpFaces.Add(tmpFace);

            return tmpFaces;
        }
        static UV calculateFaceCG(Face face)
        {
            BoundingBoxUV bbox = face.GetBoundingBox();
            // This is the centre of the face's UV bounding box, which can lie outside a
            // non-rectangular face.
            double uCoord = bbox.Min.U + System.Math.Abs(bbox.Max.U - bbox.Min.U) * 0.5;
            double vCoord = bbox.Min.V + System.Math.Abs(bbox.Max.V - bbox.Min.V) * 0.5;

            return new UV(uCoord, vCoord);
        }
    }
}
