/*
 * Builds the exportables for a structural floor: a floor object with area properties and
 * thickness, then its boundary exportables, then, for shape-edited slabs, thickness points.
 * createExportables returns an empty list for a floor that is non-structural or lacks an
 * analytical model, area properties or active curves. It throws when no boundaries can be
 * extracted. getSarThicknessPoints projects the slab's coarse edge start points onto the plane of
 * the analytical boundary and groups the originals by their projection. getThicknessAtSarPoint
 * then reduces each group to one thickness value.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using BrareRio.Analysis.Exportables;
using BrareRio.Analysis.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using BrareRio.Utils;
using Math = BrareRio.Utils.Math;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Analysis
{
   internal static class FloorExportManager
   {
      /// <summary>
      /// The property object returned by the manager is changed in place here, both for its id and,
      /// through the floor exportable, for use in the exported data.
      /// </summary>
      public static IList<IExportable> createExportables(Autodesk.Revit.DB.Floor slab, PropertyManager property_manager, StructuralNumberProvider sIdProvider)
      {
         try {
            List<IExportable> export_objects = new List<IExportable>();

            // check if it should be exported at all
            bool is_structural = false;
            // A missing parameter and a false value both skip the floor; short-circuit evaluation
            // means is_structural is only tested when readParameter succeeded.
            if (!Parameters.readParameter(slab, BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL, out is_structural) ||
                !is_structural) {
               return export_objects;
            }
            AnalyticalModel anModel = slab.GetAnalyticalModel();
            if (anModel == null) {
               return export_objects;
            }

            // get area properties
            ESAreaProperties properties = property_manager.getProperties(slab) as ESAreaProperties;

            if (properties == null) { return export_objects; }

            // An id of 0 marks properties not yet numbered, and the new id is taken from the
            // analytical model's id; non-zero ids are left unchanged.
            if (properties.Id == 0) {
               properties.Id = sIdProvider.GetStructuralAreaId(anModel.Id);
            }

            var crvArrArray = anModel.GetCurves(AnalyticalCurveType.ActiveCurves);
            // An analytical model without active curves exports nothing, not even the floor
            // object.
            if (crvArrArray.Count <= 0) {
               return export_objects;
            }

            // thickness
            CompoundStructure cs = null;
            if (slab.FloorType != null) {
               cs = slab.FloorType.GetCompoundStructure();
            }
            Debug.rvt_assert(cs != null);

            bool has_sar_thickness = false;

            // VariableLayerIndex is -1 when the type has no variable layer. Thickness points are
            // only considered when there is a variable layer, an enabled shape editor and an
            // analytical model with the variable-thickness-points parameter.
            if (cs != null && cs.VariableLayerIndex >= 0) {
               SlabShapeEditor sse = slab.SlabShapeEditor;

               if (sse != null &&
                   sse.IsEnabled &&
                   Parameters.hasParameter(anModel, BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_INCLUDES_VARIABLE_THICKNESS_POINTS)) {
                  has_sar_thickness = true;
               }
            }

            // get boundaries
            IList<IExportable> boundaries = null;
            // Surface analytical models take the boundary-loop route; any other model type falls
            // back to exporting the active curves directly.
            if (anModel is AnalyticalModelSurface) {
               boundaries = ExportHelper.getBoundariesFromAnalyticalSurface(anModel as AnalyticalModelSurface, properties);
            } else {
               Debug.rvt_assert(false); //obsolete old approach
               boundaries = ExportHelper.ExportCurvesOfArea(crvArrArray, slab);
            }
            // Unlike the filters above, an empty boundary is an error: it is logged and reported
            // to the caller as ExportableException carrying the slab id.
            if (boundaries == null || boundaries.Count == 0) {
               Debug.rvt_assert(false);
               Application.Instance.logWarning("Failed to extract boundaries of floor.", slab);
               throw new ExportableException(ResourceMgr.instance().getProvider().GetString("INVALD_ANALYTICAL_MODEL_ERROR"), slab.Id);
            }

            StructuralFloorExportable floor = new StructuralFloorExportable(slab, XYZ.BasisZ, properties);
            // Properties hold the thickness in feet; it is stored in metres and may be replaced
            // below.
            floor.Thickness = Units.ft2m(properties.Thickness);
            export_objects.Add(floor);

            export_objects.AddRange(boundaries);

            // A user-defined thickness takes precedence over the shape-edited geometry, so no
            // thickness points are exported then.
            if (has_sar_thickness && !properties.ThicknessIsUserDefined) {
               IList<IExportable> sar_thickness_points = getSarThicknessPoints(slab);
               if (sar_thickness_points == null || sar_thickness_points.Count <= 0) {
                  Debug.rvt_assert(false);
                  Application.Instance.logWarning("Failed to extract SAR thickness points of floor.", slab);
                  // Without usable points the floor keeps its uniform thickness, and the list
                  // holds only the floor and its boundaries.
                  floor.Thickness = Units.ft2m(properties.Thickness);
                  return export_objects;
               }
               // With thickness points present the floor's own thickness is zeroed, and each point
               // carries its local thickness instead.
               floor.Thickness = 0;
               export_objects.AddRange(sar_thickness_points);
            }

            return export_objects;
         } catch (ExportableException) {
            throw;
         } catch (Exception e) {
            Debug.rvt_assert(false);
            Application.Instance.logError("FloorExportManager: Unexpected exception.", e);
            throw;
         }
      }
      //--------------------------------------------------------------------------
      /// <summary>
      /// The positions of the SAR thickness points have to be exported.
      /// The information has to be added after the boundary points to have a valid verticle_projection vector.
      /// </summary>
      static IList<IExportable> getSarThicknessPoints(Autodesk.Revit.DB.Floor floor)
      {
         if (floor == null) {
            throw new System.ArgumentNullException();
         }

         List<IExportable> export_objects = new List<IExportable>();

         AnalyticalModelSurface am_surface = floor.GetAnalyticalModel() as Autodesk.Revit.DB.Structure.AnalyticalModelSurface;

         if (am_surface == null) {
            Debug.rvt_assert(false);
            return export_objects;
         }

         // Only the first boundary loop is used; the start points of its curves define the
         // reference plane and the region test later on.
         IList<CurveLoop> crvArrArray = am_surface.GetLoops(AnalyticalLoopType.Boundary);

         if (crvArrArray == null || crvArrArray.Count <= 0) {
            Debug.rvt_assert(false);
            return export_objects;
         }

         List<Curve> boundary_crvList = new List<Curve>();
         foreach (var end in crvArrArray[0]) {
            boundary_crvList.Add(end);
         }

         List<XYZ> points = new List<XYZ>();
         foreach (var crv in boundary_crvList) {
            points.Add(crv.GetEndPoint(0));
         }

         // At least three points are needed before a surface normal can be computed.
         if (points.Count <= 2) {
            Debug.rvt_assert(false);
            return export_objects;
         }

         XYZ normal = GeometryHelper.calculateSurfaceNormal(points);

         if (normal.IsZeroLength()) {
            Debug.rvt_assert(false);
            return export_objects;
         }

         // The plane passes through the first boundary point, so projections onto it lie at the
         // level of the analytical outline.
         Plane plane = Plane.CreateByNormalAndOrigin(normal, points[0]);

         // proj/sar points can be found by comparing their positions, if they are projected into the plane
         Options opt = new Options();
         opt.ComputeReferences = false;
         opt.DetailLevel = ViewDetailLevel.Coarse;

         // Coarse detail with references off is enough, since only edge positions are read.
         GeometryElement ge = floor.get_Geometry(opt);

         var collector = new EdgeCollector();
         var geom_objs = collector.collectGeometryObjects(ge);
         var sorted_points = new List<XYZ>();
         // Each collected object is cast to Edge and contributes only its start point.
         foreach (var go in geom_objs) {
            Edge E = (go as Edge);
            sorted_points.Add(E.AsCurve().GetEndPoint(0));
         }
         Debug.rvt_assert(sorted_points.Count >= 6);

         // The set and the dictionary share one tolerance comparer. Near-identical edge points are
         // therefore skipped, and near-identical projections fall into the same group.
         IEqualityComparer<XYZ> comparerXYZ = new EqualityComparerXYZ(0.05);
         var projSarPairs = new Dictionary<XYZ, List<XYZ>>(comparerXYZ);
         var hashTable = new HashSet<XYZ>(comparerXYZ);
         foreach (XYZ originalPt in sorted_points) {
            if (hashTable.Contains(originalPt)) {
               continue;
            }

            hashTable.Add(originalPt);

            // Points are projected along the global Z axis, not along the plane normal, so each
            // maps to the spot directly above or below it on the plane.
            var projPt = GeometryHelper.projectIntoPlane(plane, originalPt, XYZ.BasisZ);

            // Points already lying in the plane add nothing to the thickness and are left out.
            if (Math.isZero(projPt.DistanceTo(originalPt))) {
               continue;
            }

            // With the tolerance comparer, the first projection seen becomes the key of its group.
            // Later projections within tolerance are added to that group's list.
            if (!projSarPairs.ContainsKey(projPt)) {
               projSarPairs[projPt] = new List<XYZ>();
            }

            projSarPairs[projPt].Add(originalPt);
         }

         // determine thicknesses
         foreach (KeyValuePair<XYZ, List<XYZ>> kvp in projSarPairs) {
            XYZ projPt = kvp.Key;
            List<XYZ> sarPts = kvp.Value;

            // Thickness is computed in feet and converted to metres; a negative result is skipped.
            double thck_at_sar_point = Units.ft2m(getThicknessAtSarPoint(projPt, sarPts));

            if (Math.isLess(thck_at_sar_point, 0)) {
               Debug.rvt_assert(false);
               continue;
            }

            // A projection outside the boundary region is moved to the closest point on the
            // nearest boundary curve, so every exported point lies on or inside the outline.
            if (!CurveGeometryHelper.isPointInPlanarRegion(projPt, boundary_crvList)) {
               Curve minCrv = null;
               double minDist = double.MaxValue;
               foreach (var crv in boundary_crvList) {
                  double dist = System.Math.Abs(crv.Distance(projPt));
                  if (Math.isLess(dist, minDist)) {
                     minCrv = crv;
                     minDist = dist;
                  }
               }
               Debug.rvt_assert(Math.isGreater(minDist, 0));

               var result = minCrv.Project(projPt);
               projPt = result.XYZPoint;
            }

            // Conversion to metres happens only after the region test and the snapping, which work
            // in Revit's internal units.
            XYZ exportPoint = Units.pt2m(projPt);
            export_objects.Add(new SAR_Point(exportPoint, thck_at_sar_point, floor));
         }

         Debug.rvt_assert(export_objects.Count >= 3);

         return export_objects;
      }
      //----------------------------------
      /// <summary>
      ///  We are only interested in points to project onto the boundary points.
      ///  Thus, we take projPoint as origin. The normal points towards the SAR-points which was during the
      ///  creation of the analytical model was the "top" of the parent element. Thus, we have to find the
      ///  point "opposite" to that normal.
      /// </summary>
      /// <returns>thickness</returns>
      static double getThicknessAtSarPoint(XYZ projectedPoint, IList<XYZ> sourcePoints)
      {
         // An empty group gives zero thickness; a single point gives its plain distance to the
         // projection.
         if (sourcePoints.Count == 0) { return 0; }
         if (sourcePoints.Count == 1) { return sourcePoints[0].DistanceTo(projectedPoint); }
         
         XYZ normal = null;
         // The direction from the first point not coinciding with the projection towards the
         // projection is the reference; every other point is classified against it.
         foreach (var point in sourcePoints) {
            if (!point.IsAlmostEqualTo(projectedPoint)) {
               normal = (projectedPoint - point).Normalize();
               break;
            }
         }

         if (normal.IsZeroLength()) { return 0; }

         XYZ opposite = -normal;

         List<XYZ> positiveDirection = new List<XYZ>();
         List<XYZ> negativeDirection = new List<XYZ>();

         foreach (var point in sourcePoints) {
            if (!point.IsAlmostEqualTo(projectedPoint)) {
               var direction = (projectedPoint - point).Normalize();
               // A positive dot product puts a point on the reference side, while perpendicular or
               // opposite directions count as the other side.
               if (direction.DotProduct(normal) > 0) {
                  positiveDirection.Add(point); 
               } else {
                  negativeDirection.Add(point);
               }
            }
         }

         double thickness = 0;
         // With points on both sides, thickness is the farthest distance on one side plus the
         // farthest on the other; e.g. 0.3 and 0.2 give 0.5.
         bool calculate = positiveDirection.Count > 0 && negativeDirection.Count > 0;
         if (calculate) {
            double biggest1 = 0;
            foreach (var point in positiveDirection) {
               biggest1 = System.Math.Max(biggest1, point.DistanceTo(projectedPoint));
            }

            double biggest2 = 0;
            foreach (var point in negativeDirection) {
               biggest2 = System.Math.Max(biggest2, point.DistanceTo(projectedPoint));
            }

            thickness = biggest1 + biggest2;
         } else if (positiveDirection.Count > 0) {
            double maxDistance = 0;
            double minDistance = double.MaxValue;
            foreach (var point in positiveDirection) {
               minDistance = System.Math.Min(minDistance, point.DistanceTo(projectedPoint));
               maxDistance = System.Math.Max(maxDistance, point.DistanceTo(projectedPoint));
            }
            thickness = maxDistance - minDistance;
         } else if (negativeDirection.Count > 0) {
            double maxDistance = 0;
            double minDistance = double.MaxValue;
            foreach (var point in negativeDirection) {
               minDistance = System.Math.Min(minDistance, point.DistanceTo(projectedPoint));
               maxDistance = System.Math.Max(maxDistance, point.DistanceTo(projectedPoint));
            }
            thickness = maxDistance - minDistance;
         }
         
         Debug.rvt_assert(Math.isGreaterOrEqual(thickness, 0));

         return thickness;
      }
   }
}
