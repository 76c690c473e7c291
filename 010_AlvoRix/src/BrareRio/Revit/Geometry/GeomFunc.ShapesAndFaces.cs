/*
 * Builds Revit elements and faces from curves, solids and point lists, and answers small geometric
 * queries on faces, boxes and angles. The two family paths share one sequence: a new family
 * document is made from a generic model template, filled inside its own transaction, saved to a
 * temporary .rfa, closed, loaded into the target document and placed at the origin using the
 * family's first symbol. The DirectShape helpers put geometry directly into the target document
 * under a category. Faces come either from a thin blend or extrusion solid, keeping the cap whose
 * normal matches, or from BRepBuilder as an open shell. The face-lookup helpers sample a point on
 * each face to compare normals or distances.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio;
using BrareRio.Revit;

using BrareRio.DBUtils;
using BrareRio.Utils;

using Math = System.Math;

namespace BrareRio.Revit.Geometry
{
    public static partial class GeomFunc
    {
        /// <summary>
        /// Turns the curves into reference points joined by one curve-by-points inside a new
        /// family, then places that family in revitDoc. Every failure before placement logs an
        /// error and returns null. Loading and NewFamilyInstance change revitDoc, so the caller
        /// needs an open transaction on it.
        /// </summary>
        public static FamilyInstance createModelCurvesAsFamilyInstance(IEnumerable<Curve> curves, Document revitDoc, XYZ defNormal = null)
        {
            var app = Application.Instance.RevitUIApplication.Application;
            var templatePath = Common.findGenericModelTemplate(app);
            // The file name here is used only in the log message; nothing is opened with it.
            if(String.IsNullOrEmpty(templatePath)) {
                var file = "Metric Generic Model Adaptive.rft";
                Application.Instance.logError($"No valid family template found. templates: {app.FamilyTemplatePath}\nfile:{file}");
                return null;
            }
            var fDoc = app.NewFamilyDocument(templatePath);
            if(fDoc == null) {
                Application.Instance.logError($"Cannot create family document.");
                return null;
            }
            // The family document needs its own transaction, and it is committed before SaveAs so
            // that the saved file holds the new points and curve.
            using(var t = new Transaction(fDoc, "Convert2FreeFormAsFamily")) {
                t.Start();
                create3dModelCurvesInFamilyDocument(curves, fDoc);
                t.Commit();
            }
            var ext = ".rfa";
            // A GUID name keeps concurrent or repeated calls from clashing in the temp folder.
            var rfaFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ext);

            var opts = new SaveAsOptions();
            opts.OverwriteExistingFile = true;
            fDoc.SaveAs(rfaFile, opts);
            // The content is already on disk in rfaFile, so the family document is closed without
            // a second save.
            fDoc.Close(saveChanges: false);

            var fh = new FamilyDocumentManager();
            var family = fh.loadFamily(revitDoc, rfaFile);
            if(family == null) {
                Application.Instance.logError($"Cannot load family in document.");
                return null;
            }
            FamilySymbol symInstance = null;
            // Takes the first id that resolves to a FamilySymbol, in the order GetFamilySymbolIds
            // returns them.
            foreach(var sid in family.GetFamilySymbolIds()) {
                var fs = revitDoc.getElement<FamilySymbol>(sid);
                if(fs != null) {
                    symInstance = fs;
                    break;
                }
            }
            if(symInstance == null) {
                Application.Instance.logError($"Cannot find any family symbol in document.");
                return null;
            }
            // Revit refuses to place an instance of an inactive symbol, so it is activated first.
            if(!symInstance.IsActive) {
                symInstance.Activate();
            }
            // Placed at XYZ.Zero, so the family's own coordinates are used with no offset.
            var inst = revitDoc.Create.NewFamilyInstance(XYZ.Zero, symInstance, StructuralType.UnknownFraming);
            if(File.Exists(rfaFile)) {
                File.Delete(rfaFile);
            }
            return inst;
        }

        /// <summary>
        /// The ApplicationDataId is objId followed by the new element's integer id, so shapes made
        /// with the same objId still differ; for example "Id_" and id 12345 give "Id_12345".
        /// </summary>
        public static DirectShape createModelCurvesAsDirectShape( 
            IEnumerable<Curve> curves, 
            Document revitDoc, 
            BuiltInCategory category = BuiltInCategory.OST_GenericModel, 
            string appId = "ApplicationId", 
            string objId = "Id_", 
            string name = "")
        {
            // The id must exist before ApplicationDataId is built, which is why the element is
            // created first.
            var ds = DirectShape.CreateElement(revitDoc, new ElementId(category));
            ds.ApplicationId = appId;
            ds.ApplicationDataId = objId + ds.Id.IntegerValue.ToString();
            ds.SetName(name);
            ds.SetShape(curves.Select(cv=>(GeometryObject)cv).ToList());

            return ds;
        }

        /// <summary>
        /// Converts the IGeoCurve with toGeometryObjects. ApplicationDataId is objId as given, so
        /// repeated calls share it unless the caller passes different values.
        /// </summary>
        public static DirectShape createModelAsDirectShape( 
            IGeoCurve curve, 
            Document revitDoc, 
            BuiltInCategory category = BuiltInCategory.OST_GenericModel, 
            string appId = "ApplicationId", 
            string objId = "GeometryId", 
            string name = "")
        {
            var ds = DirectShape.CreateElement(revitDoc, new ElementId(category));
            ds.ApplicationId = appId;
            ds.ApplicationDataId = objId;
            ds.SetName(name);
            ds.SetShape(toGeometryObjects(curve));

            return ds;
        }

        /// <summary>
        /// Wraps ready-made geometry objects in a DirectShape, copying the sequence into a list
        /// because SetShape takes a list.
        /// </summary>
        public static DirectShape createAsDirectShape(IEnumerable<GeometryObject> geometry,
            Document revitDoc,
            BuiltInCategory category = BuiltInCategory.OST_GenericModel,
            string appId = "ApplicationId",
            string objId = "GeometryId",
            string name = "")
        {
            var ds = DirectShape.CreateElement(revitDoc, new ElementId(category));
            ds.ApplicationId = appId;
            ds.ApplicationDataId = objId;
            ds.SetName(name);
            ds.SetShape(geometry.ToList());

            return ds;
        }

        /// <summary>
        /// Joins the curves with PolyCurve.create, adds a reference point at each of its points and
        /// threads one CurveByPoints through them. It returns null for no curves, a failed join or
        /// no created points. FamilyCreate only works in a family document, inside an open
        /// transaction.
        /// </summary>
        static CurveByPoints create3dModelCurvesInFamilyDocument(IEnumerable<Curve> curves, Document revitDoc)
        {
            List<ModelCurve> mcurves = new List<ModelCurve>();
            if(!curves.Any()) {
                return null;
            }
            var polyCurve = PolyCurve.create(curves.ToList());
            if(polyCurve == null)
                return null;

            var pts = polyCurve.Points;
            var refPtArray = new ReferencePointArray();
            foreach(var pt in polyCurve.Points) {
                var refPt = revitDoc.FamilyCreate.NewReferencePoint(pt);
                if(refPt!=null)
                    refPtArray.Append(refPt);
            }
            // No points means no curve can be built; without this guard NewCurveByPoints would
            // receive an empty array.
            if(refPtArray.Size <= 0)
                return null;

            var curveArray = revitDoc.FamilyCreate.NewCurveByPoints(refPtArray);
            return curveArray;
        }

        /* create family from model consist of solids */
        public static FamilyInstance createModelAsFamilyInstance(
            IEnumerable<Solid> model, Document revitDoc, Autodesk.Revit.ApplicationServices.Application app, 
            string instanceName = null,
            string familyTemplatePath = null)
        {
            // With no template path given, the application's generic model template is looked up.
            if(String.IsNullOrWhiteSpace(familyTemplatePath)) {
                familyTemplatePath = Common.findGenericModelTemplate(app);
            }
            // File.Exists is false for a null or empty path, so a failed lookup is caught here
            // too.
            if(!File.Exists(familyTemplatePath)) {
                Application.Instance.logError($"No valid family template found. templates: {app.FamilyTemplatePath}\nfile:{familyTemplatePath}");
                return null;
            }
            var fDoc = app.NewFamilyDocument(familyTemplatePath);
            if(fDoc == null) {
                Application.Instance.logError($"Cannot create family document.");
                return null;
            }
            // Each solid becomes its own FreeFormElement in the family; the returned element is
            // not used further.
            using(var t = new Transaction(fDoc, "CreateFreeFormAsFamily")) {
                t.Start();

                foreach(var solid in model) {
                    var freeForm = FreeFormElement.Create(fDoc, solid);
                }
                t.Commit();
            }
            var ext = ".rfa";
            // The file is named after instanceName when one is given, otherwise after a GUID.
            // OverwriteExistingFile lets a repeated name replace an older temp file.
            var file = Path.Combine(Path.GetTempPath(), (String.IsNullOrWhiteSpace(instanceName)?Guid.NewGuid().ToString():instanceName) + ext);
           
            var opts = new SaveAsOptions();
            opts.OverwriteExistingFile = true;
            fDoc.SaveAs(file, opts);
            fDoc.Close(saveChanges: false);

            var fh = new FamilyDocumentManager();
            var family = fh.loadFamily(revitDoc, file);
            if(family == null) {
                Application.Instance.logError($"Cannot load family in document.");
                return null;
            }
            FamilySymbol symInstance = null;
            foreach(var sid in family.GetFamilySymbolIds()) {
                var fs = revitDoc.getElement<FamilySymbol>(sid);
                if(fs != null) {
                    symInstance = fs;
                    break;
                }
            }
            if(symInstance==null) {
                Application.Instance.logError($"Cannot find any family symbol in document.");
                return null;
            }
            if(!symInstance.IsActive) {
                symInstance.Activate();
            }
            var inst = revitDoc.Create.NewFamilyInstance(XYZ.Zero, symInstance, StructuralType.UnknownFraming);
            if(File.Exists(file)) {
                File.Delete(file);
            }
            return inst;
        }

        /// <summary>
        /// Makes a material from source usable in fDoc. It returns the id of the first fDoc
        /// material with the same name if there is one, otherwise copies it across. The result is
        /// InvalidElementId when matId is not a material in source or the copy yields nothing. The
        /// copy changes fDoc, so a transaction on fDoc must be open.
        /// </summary>
        static ElementId getOrCreateMaterialInFamilyDocument(Document source, Document fDoc, ElementId matId)
        {
            var mat = source.getElement<Material>(matId);
            if(mat == null) {
                return ElementId.InvalidElementId;
            }
            var fMats = fDoc.collectElements<Material>();
            var matExists = fMats.FirstOrDefault(it => it.Name == mat.Name);
            if(matExists!=null) {
                return matExists.Id;
            }
            var options = new CopyPasteOptions();
            // CopyMaterialNamesHandler decides what happens when copied type names clash with
            // names already in fDoc.
            options.SetDuplicateTypeNamesHandler(new CopyMaterialNamesHandler());
            var ids = ElementTransformUtils.CopyElements(source, new List<ElementId>(1) { matId }, fDoc, Transform.Identity, options);
            if(!ids.Any()) {
                return ElementId.InvalidElementId;
            }
            return ids.First();
        }
        /// <summary>
        /// Returns the midpoint of the face's UV bounding box, not its true centroid. For an
        /// L-shaped or holed face it can fall outside the face, which is why solidFaceWithNormal
        /// checks IsInside. For example, U in [0,4] and V in [2,6] give (2,4).
        /// </summary>
        public static UV calculateFaceCG(Face face)
        {
            var bb = face.GetBoundingBox();
            var uC = bb.Min.U + Math.Abs(bb.Max.U - bb.Min.U) * 0.5;
            var vC = bb.Min.V + Math.Abs(bb.Max.V - bb.Min.V) * 0.5;
            var uv = new UV(uC, vC);
            return uv;
        }
        /// <summary>
        /// Same midpoint rule as calculateFaceCG, but for a box the caller already has.
        /// </summary>
        public static UV calculateBboxCG(BoundingBoxUV bb)
        {
            var uC = bb.Min.U + Math.Abs(bb.Max.U - bb.Min.U) * 0.5;
            var vC = bb.Min.V + Math.Abs(bb.Max.V - bb.Min.V) * 0.5;
            var uv = new UV(uC, vC);
            return uv;
        }
        /// <summary>
        /// Midpoint of Min and Max; the box's Transform is not applied, so the point is in the
        /// box's own coordinates.
        /// </summary>
        public static XYZ calculateBboxCG(BoundingBoxXYZ Bbox)
        {
            var xC = Bbox.Min.X + Math.Abs(Bbox.Max.X - Bbox.Min.X) * 0.5;
            var yC = Bbox.Min.Y + Math.Abs(Bbox.Max.Y - Bbox.Min.Y) * 0.5;
            var zC = Bbox.Min.Z + Math.Abs(Bbox.Max.Z - Bbox.Min.Z) * 0.5;
            var xyz = new XYZ(xC, yC, zC);
            return xyz;
        }
        /// <summary>
        /// Moves the angle by one turn at most, so inputs within three half-turns of zero end up in
        /// [-pi, pi]. For example, 4 becomes 4 - 6.283 = -2.283.
        /// </summary>
        public static double reduceAngle(double angle)
        {//[-pi, pi]
            if(BrareRio.Utils.Math.isGreater(angle, Math.PI)) {
                angle = angle - 2 * Math.PI;
            }
            else if(BrareRio.Utils.Math.isLess(angle, -Math.PI)) {
                angle = angle + 2 * Math.PI;
            }
            return angle;
        }

        /// <summary>
        /// Returns [min, max] rows of x, y, z over the tessellation points of all curves. With no
        /// curves or no points, min stays +infinity and max stays -infinity, so callers can tell
        /// that the box is empty.
        /// </summary>
        public static double[][] createBoudingBox(IList<Curve> curves)
        {
            var bb = new double[2][];
            bb[0] = new double[3]; bb[1] = new double[3];
            bb[0][0] = double.PositiveInfinity;
            bb[0][1] = double.PositiveInfinity;
            bb[0][2] = double.PositiveInfinity;
            bb[1][0] = double.NegativeInfinity;
            bb[1][1] = double.NegativeInfinity;
            bb[1][2] = double.NegativeInfinity;

            foreach(var curve in curves) {
                var points = curve.Tessellate();
                foreach(var pt in points) {
                    if(pt.X < bb[0][0])
                        bb[0][0] = pt.X;
                    if(pt.Y < bb[0][1])
                        bb[0][1] = pt.Y;
                    if(pt.Z < bb[0][2])
                        bb[0][2] = pt.Z;

                    if(pt.X > bb[1][0])
                        bb[1][0] = pt.X;
                    if(pt.Y > bb[1][1])
                        bb[1][1] = pt.Y;
                    if(pt.Z > bb[1][2])
                        bb[1][2] = pt.Z;
                }
            }
            return bb;
        }

        /// <summary>
        /// Makes a thin solid by blending the boundary with a copy of it moved 0.001 internal units
        /// against direction, then keeps the cap facing along direction, which is the face on the
        /// original curves. With no direction, it uses the normal of the boundary polygon.
        /// </summary>
        static Face createFaceUsinBlendGeometry(IList<Curve> corrCurves, XYZ direction = null)
        {
            var outerLoop = CurveGeometryHelper.toCurveLoop(corrCurves);

            if(direction == null) {
                var poly = CurveGeometryHelper.toPolygon(corrCurves);
                var normal = GeometryHelper.calculateSurfaceNormal(poly);
                direction = normal;
            }

            const double length = 0.001;
            var innerLoop = moveCurves(corrCurves, -direction, length);
             
            var vertices = new List<VertexPair>();
            // Vertex i of the outer loop pairs with vertex i of the inner loop. This works because
            // the inner loop is a pure translation with the same count and start.
            for(int count = 0; count < outerLoop.Count(); count++) {
                vertices.Add(new VertexPair(count, count));
            }

            var tmpSolid = GeometryCreationUtilities.CreateBlendGeometry(outerLoop, innerLoop, vertices);
            // The solid extends along -direction, so only the cap on the original curves has an
            // outward normal along direction.
            var face = solidFaceWithNormal(tmpSolid, direction);
            return face;
        }

        /// <summary>
        /// Builds a one-face open shell on the surface, or on a plane through the first polygon
        /// point with the computed normal, and returns that face. Edges and coedges are added in
        /// list order and never reversed, so the curves must already run head to tail around a
        /// closed loop.
        /// </summary>
        public static Face createFaceUsingBRep(IList<Curve> boundary, Surface surface = null)
        {
            var builder = new BRepBuilder(BRepType.OpenShell);

            if(surface == null) {
                var poly = CurveGeometryHelper.toPolygon(boundary);
                var normal = GeometryHelper.calculateSurfaceNormal(poly);
                surface = Plane.CreateByNormalAndOrigin(normal, poly.First());
            }
            var brepSurfaceData = BRepBuilderSurfaceGeometry.Create(surface, null);
            BRepBuilderGeometryId faceId = builder.AddFace(brepSurfaceData, false);
            BRepBuilderGeometryId loopId = builder.AddLoop(faceId);
            var edgeIds = new List<BRepBuilderGeometryId>();

            foreach(var curve in boundary) {
                var edgeData = BRepBuilderEdgeGeometry.Create(curve);
                var newId = builder.AddEdge(edgeData);
                edgeIds.Add(newId);
            }
            foreach(var id in edgeIds) {
                builder.AddCoEdge(loopId, id, false);
            }
            builder.FinishLoop(loopId);
            builder.FinishFace(faceId);
            
            // Only an outright Failure is rejected; any other outcome goes on to GetResult.
            var outcome = builder.Finish();
            if(outcome == BRepBuilderOutcome.Failure) {
                Application.Instance.logError("Cannot create Face using BRep");
                return null;
            }
            var shape = builder.GetResult();
            var face = shape.Faces[0];
            return face;
        }

        /// <summary>
        /// Same construction as createFaceUsingBRep, but it returns the whole open-shell solid and
        /// can give the face a material.
        /// </summary>
        public static Solid createFaceAsSolid(IList<Curve> boundary, Surface surface = null, ElementId materialId = null)
        {
            var builder = new BRepBuilder(BRepType.OpenShell);

            if(surface == null) {
                var poly = CurveGeometryHelper.toPolygon(boundary);
                var normal = GeometryHelper.calculateSurfaceNormal(poly);
                surface = Plane.CreateByNormalAndOrigin(normal, poly.First());
            }
            var brepSurfaceData = BRepBuilderSurfaceGeometry.Create(surface, null);
            
            BRepBuilderGeometryId faceId = builder.AddFace(brepSurfaceData, false);
            BRepBuilderGeometryId loopId = builder.AddLoop(faceId);
            var edgeIds = new List<BRepBuilderGeometryId>();

            foreach(var curve in boundary) {
                var edgeData = BRepBuilderEdgeGeometry.Create(curve);

                var newId = builder.AddEdge(edgeData);
                edgeIds.Add(newId);
            }
            foreach(var id in edgeIds) {
                builder.AddCoEdge(loopId, id, false);
            }
            builder.FinishLoop(loopId);
            builder.FinishFace(faceId);

            // The material has to be set before Finish; null and invalid ids leave the face
            // without one.
            if(materialId!=null && materialId!=ElementId.InvalidElementId) {
                builder.SetFaceMaterialId(faceId, materialId);
            }
            var outcome = builder.Finish();
            if(outcome == BRepBuilderOutcome.Failure) {
                Application.Instance.logError("Cannot create Face as solid");
                return null;
            }
            var shape = builder.GetResult();

            return shape;
        }

        /// <summary>
        /// Goes through the blend path, so the normal comes from the boundary polygon.
        /// </summary>
        public static Face createFace(IList<Curve> boundary, Surface surface = null)
        {
            return createFaceUsinBlendGeometry(boundary);
        }
        /// <summary>
        /// The explicit normal decides both the offset side and which cap is returned.
        /// </summary>
        public static Face createFace(IList<Curve> boundary, XYZ normal)
        {
            return createFaceUsinBlendGeometry(boundary, normal);
        }
        /// <summary>
        /// Fewer than three points cannot bound an area, so null is returned.
        /// </summary>
        public static Face createFace(IList<XYZ> poly)
        {
            if(poly.Count < 3) {
                return null;
            }
            // Closes the polygon by appending its first point to the caller's list, which changes
            // that list.
            if(!poly.First().IsAlmostEqualTo(poly.Last())) {
                poly.Add(poly.First());
            }
            var boundary = xyzSet2curveSet(poly, true);

            var normal = GeometryHelper.calculateSurfaceNormal(poly);
            var surface = Plane.CreateByNormalAndOrigin(normal, poly.First());
            return createFace(boundary, surface);
        }
        /// <summary>
        /// Each inner list is turned into a CurveLoop, and the result goes to the loop-based
        /// overload.
        /// </summary>
        public static Face createFace(IList<IList<Curve>> curves) 
        {
            var curveLoops = curves.Select(loop => loop.toCurveLoop()).ToList();
            return createFace(curveLoops);
        }

        /// <summary>
        /// Extrudes all loops 0.001 units against the normal of the first loop and returns the cap
        /// facing that normal. Further loops act as holes, as CreateExtrusionGeometry treats them.
        /// An empty list throws in First.
        /// </summary>
        public static Face createFace(IList<CurveLoop> loops)
        {
            var poly = loops.First().ToList().toPolygon();
            var normal = GeometryHelper.calculateSurfaceNormal(poly);
            const double length = 0.001;
            var solid = GeometryCreationUtilities.CreateExtrusionGeometry(loops, -normal, length);
            var face = solidFaceWithNormal(solid, normal);
            return face;
        }

        /// <summary>
        /// Finds a UV point on the face. It triangulates the face and returns the projection of the
        /// first triangle centroid that lands inside. With no mesh it falls back to UV.Zero if that
        /// is inside, else null. If no point is found it asserts and returns null.
        /// </summary>
        public static UV getPointUVonFace(Face face, double LoD = .5)
        {
            var tmpMesh = face.Triangulate(LoD);
            if(tmpMesh == null) {
                if(!face.IsInside(UV.Zero))
                    return null;
                return UV.Zero;
            }
            var count = tmpMesh.NumTriangles;
            if(count > 0) {
                for(int i = 0; i < count; i++) {
                    var mt = tmpMesh.get_Triangle(i);
                    IList<XYZ> xyz = new List<XYZ>() {
                    mt.get_Vertex(0),
                    mt.get_Vertex(1),
                    mt.get_Vertex(2),};
                    // A centroid lies on the flat triangle, which can sit off a curved face, so it
                    // is projected back onto the face before testing.
                    var CG = GeometryHelper.calculateCenterOfGravityOfPolygon(xyz);
                    var ir = face.Project(CG);
                    if(ir != null && ir.UVPoint != null && face.IsInside(ir.UVPoint)) {
                        return ir.UVPoint;
                    }
                }
            }
            Debug.rvt_assert(false, "Not any Point on the face was found!");
            return null;
        }

        /// <summary>
        /// Returns the first face whose normal at one sample point is codirectional with normal, or
        /// null. For curved faces only that single point is compared.
        /// </summary>
        public static Face solidFaceWithNormal(Solid tmpSolid, XYZ normal)
        {
            Face face = null;
            foreach(Face faceIt in tmpSolid.Faces) {
                // The box midpoint is tried first and replaced by a triangulation point only when
                // it lies outside the face.
                var UVPoint = calculateFaceCG(faceIt);
                if(!faceIt.IsInside(UVPoint))
                    UVPoint = getPointUVonFace(faceIt, 0.5);
                if(BrareRio.DBUtils.GeometryHelper.isCodirectional(faceIt.ComputeNormal(UVPoint), normal)) {
                    face = faceIt;
                    break;
                }
            }
            return face;
        }
        /// <summary>
        /// Collects every face whose normal at its UV box midpoint is codirectional with normal, in
        /// Faces order.
        /// </summary>
        public static List<Face> findALLsolidFacesWithNormal(Solid tmpSolid, XYZ normal)
        {
            List<Face> faces = new List<Face>();
            foreach(Face faceIt in tmpSolid.Faces) {
                var UVPoint = calculateFaceCG(faceIt);
                if(BrareRio.DBUtils.GeometryHelper.isCodirectional(faceIt.ComputeNormal(UVPoint), normal)) {
                    faces.Add(faceIt);
                }
            }
            return faces;
        }
        /// <summary>
        /// Collects every face whose closest-point projection of pt is within tol. The default
        /// 1e-08 in internal units means pt must lie on the face.
        /// </summary>
        public static List<Face> findALLsolidFacesWithPoint(Solid tmpSolid, XYZ pt, double tol = 1e-08)
        {
            List<Face> faces = new List<Face>();
            foreach(Face faceIt in tmpSolid.Faces) {
                var ira = faceIt.Project(pt);
                if(ira != null && ira.Distance.isAlmostEqualTo(0, tol)) {
                    faces.Add(faceIt);
                }
            }
            return faces;
        }
    }
}
