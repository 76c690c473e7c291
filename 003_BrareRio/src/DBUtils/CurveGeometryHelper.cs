using System;
using System.Collections.Generic;

using System.Linq;

using Autodesk.Revit.DB;

using BrareRio.Utils;
using Math = BrareRio.Utils.Math;

namespace BrareRio.DBUtils {
   public static class CurveGeometryHelper {
      public static Dictionary<Curve, List<double>> calculateAllIntersections(
          IList<Curve> curves) {
         Dictionary<Curve, List<Curve>> equalCurves;
         Dictionary<Curve, List<Curve>> containedCurves;
         return calculateAllIntersections(curves, out equalCurves, out containedCurves);
      }

      /// <summary>
      /// Computes all points at which each pair of the given curves intersects.
      /// This method also detects curves that are equal to other curves
      /// and curves that lie within other curves.
      /// Note that a Line can still intersect itself because the endpoints
      /// of a bound Line are considered to be intersection points. 
      /// Note that Plane geometry is assumed / required.
      /// </summary>
      /// <param name="curves">All curves in the collection are intersected, pairwise</param>
      /// <param name="equalCurves">
      /// Dictionary with an entry for each curve that is equal to some other curve. 
      /// The curves to which the curve is equal are stored as List&lt;Curve&gt;.
      /// </param>
      /// <param name="containedCurves">
      /// Dictionary with an entry for each curve that contains some other curve.
      /// The curves which lie within the curve are stored as List&lt;Curve&gt;.
      /// </param>
      /// <returns>
      /// A dictionary whose keys are the curves of the given collection which intersect
      /// some other curve.
      /// The value for each key is a sorted list of parameters at 
      /// which the corresponding curve intersects one of the 
      /// other curves in the collection.
      /// </returns>
      public static Dictionary<Curve, List<double>> calculateAllIntersections(
          IList<Curve> curves,
          out Dictionary<Curve, List<Curve>> equalCurves,
          out Dictionary<Curve, List<Curve>> containedCurves) {
         if (curves == null) {
            throw new ArgumentNullException();
         }
         if (curves.Count <= 1) {
            throw new ArgumentOutOfRangeException("The Curve array must contain at least two curves.");
         }

         // A SortedSet keeps each curve's parameters ascending and drops exact duplicates, for
         // example when several neighbours cross at the same vertex.
         Dictionary<Curve, SortedSet<double>> intersectionParameters = new Dictionary<Curve, SortedSet<double>>();
         equalCurves = new Dictionary<Curve, List<Curve>>();
         containedCurves = new Dictionary<Curve, List<Curve>>();
         // Each ordered pair is visited twice, (i, j) and (j, i), so both curves of a crossing get
         // their own key, and the same containment can be recorded from either side.
         foreach (Curve curve_i in curves) {
            Debug.rvt_assert((object)curve_i != null);
            if (curve_i == null) {
               continue;
            }
            foreach (Curve curve_j in curves) {
               Debug.rvt_assert((object)curve_j != null);
               // The comparison is by reference, so two distinct but geometrically identical
               // curves are still compared and land in equalCurves.
               if (curve_j == null || curve_i == curve_j) {
                  continue; // Don't include pairs with reference equality
               }
               IntersectionResultArray intersectionResultArray = new IntersectionResultArray();
               SetComparisonResult setComparisonResult = SetComparisonResult.BothEmpty;
               // A pair whose Intersect call throws is skipped, so it adds nothing to any of the
               // three results.
               try {
                  setComparisonResult = curve_i.Intersect(curve_j, out intersectionResultArray);
               } catch {
                  // Some pairs are not allowed to intersect 
                  Debug.rvt_assert(false);
                  continue;
               }
               switch (setComparisonResult) {
               case SetComparisonResult.Disjoint:
                  // There is no intersection between the two curves
                  break;
               case SetComparisonResult.Overlap:
                  // The two curves intersect
                  if (!intersectionParameters.ContainsKey(curve_i)) {
                     intersectionParameters.Add(curve_i, new SortedSet<double>());
                  }
                  Debug.rvt_assert(!intersectionResultArray.IsEmpty);
                  foreach (IntersectionResult intersectionResult in intersectionResultArray) {
                     // U is the parameter on curve_i, the receiver of Intersect, so every stored
                     // value belongs to the key curve.
                     intersectionParameters[curve_i].Add(intersectionResult.UVPoint.U);
                  }
                  break;
               case SetComparisonResult.Superset:
                  // The other curve lies within this curve
                  if (!containedCurves.ContainsKey(curve_i)) {
                     containedCurves.Add(curve_i, new List<Curve>());
                  }
                  containedCurves[curve_i].Add(curve_j);
                  break;
               case SetComparisonResult.Subset:
                  Debug.rvt_assert(intersectionResultArray.IsEmpty || intersectionResultArray.Size == 1);
                  
                  // An empty result means curve_i lies along curve_j. A single result means they
                  // only touch at one point, which is stored as an ordinary intersection
                  // parameter.
                  if (intersectionResultArray.IsEmpty) {
                     // This curve lies within the other curve
                     if (!containedCurves.ContainsKey(curve_j)) {
                        containedCurves.Add(curve_j, new List<Curve>());
                     }
                     containedCurves[curve_j].Add(curve_i); 
                  } else {
                     if (!intersectionParameters.ContainsKey(curve_i)) {
                        intersectionParameters.Add(curve_i, new SortedSet<double>());
                     }
                     intersectionParameters[curve_i].Add(intersectionResultArray[0].UVPoint.U);
                  }
                  break;
               case SetComparisonResult.Equal:
                  //  The two curves are identical
                  if (!equalCurves.ContainsKey(curve_i)) {
                     equalCurves.Add(curve_i, new List<Curve>());
                  }
                  equalCurves[curve_i].Add(curve_j);
                  break;
               default:
                  Debug.rvt_assert(false);
                  break;
               }
            }
         }

         // Flattens the sorted sets into lists, keeping the ascending order. Curves with no
         // Overlap or touching Subset result get no key.
         Dictionary<Curve, List<double>> result = new Dictionary<Curve, List<double>>();
         foreach (KeyValuePair<Curve, SortedSet<double>> kvp in intersectionParameters) {
            result[kvp.Key] = new List<double>();
            foreach (double param in kvp.Value) {
               result[kvp.Key].Add(param);
            }
         }
         return result;
      }

      /// <summary>
      /// Determines whether a point is inside a planar 2D region.
      /// </summary>
      /// <param name="pt">Point to be tested.</param>
      /// <param name="region">Boundaries of the region. 
      /// If the first and last points in the collection are not equal, 
      /// then an additional segment will be included in the calculated 
      /// region automatically. The segments should be contiguous. </param>
      public static bool isPointInPlanarRegion(XYZ pt, IList<XYZ> region, XYZ normal = null, double tol = 1e-8) {
         if (pt == null ||
             region == null) {
            throw new ArgumentNullException();
         }
         Debug.rvt_assert(region.Count >= 3);

         XYZ planeNormal = new XYZ();

         if (normal == null) {
            IList<XYZ> arePlanar = null;
            if (region.Count >= 3) {
               var uniquePoints = findThreeNoncollinearPoints(region);
               if (uniquePoints != null) {
                  arePlanar = new List<XYZ>() { uniquePoints.Item1, uniquePoints.Item2, uniquePoints.Item3 };
               }
            }
            if (arePlanar == null) {
               arePlanar = region;
            }
            if (arePlanar == null ||
                arePlanar.Count <= 2) {
               throw new InvalidOperationException("Failed to calculate the normal of the region plane.");
            }
            planeNormal = GeometryHelper.calculateSurfaceNormal(arePlanar);
         } else {
            planeNormal = normal;
         }
         Debug.rvt_assert(!planeNormal.IsZeroLength());
         if (planeNormal.IsZeroLength()) {
            throw new InvalidOperationException("Failed to calculate the normal of the region plane.");
         }

         // rotate the problem into the XY-plane, to make it simpler.
         List<XYZ> plane_region = new List<XYZ>(region);
         // Closes the loop with a copy of the first point. polygonContains also wraps the last
         // vertex back to index 0, so the extra point only adds a zero-length edge whose delta is
         // 0.
         if (!plane_region.First().IsAlmostEqualTo(plane_region.Last(), tol)) {
            // If the given region doesn't describe a loop, we need to add an extra segment
            plane_region.Add(plane_region.First());
         }

         // Rotates the plane normal onto +Z so containment becomes a 2D test on X and Y. A normal
         // pointing down -Z is flipped with a half turn about X instead, because the cross product
         // with Z would be zero there.
         Transform rotationNormalToZ = Transform.Identity;
         if (!GeometryHelper.isParallel(planeNormal, XYZ.BasisZ)) {
            // rotate the normal of the region into the z-axis
            rotationNormalToZ = Transform.CreateRotation(planeNormal.CrossProduct(XYZ.BasisZ), planeNormal.AngleTo(XYZ.BasisZ));
         } else if (!GeometryHelper.isCodirectional(planeNormal, XYZ.BasisZ, tol)) {
            // flip the region upside down
            rotationNormalToZ = Transform.CreateRotation(XYZ.BasisX, System.Math.PI);
         }
         pt = rotationNormalToZ.OfPoint(pt);

         // check whether the point lies in the plane - because otherwise we cannot
         // check containment reliably
         if (!Math.isEqual(pt.Z, rotationNormalToZ.OfPoint(plane_region[0]).Z, tol)) {
            return false;
         }
         List<XYZ> plane_regionNormalToZ = new List<XYZ>();
         foreach (XYZ name in plane_region) {
            XYZ tmp = rotationNormalToZ.OfPoint(name);
            plane_regionNormalToZ.Add(tmp);
         }
         UV pt2d = new UV(pt.X, pt.Y);
         List<UV> plane_region2d = plane_regionNormalToZ.Select((XYZ tmp) => {
            return new UV(tmp.X, tmp.Y);
         }).ToList();
         return polygonContains(plane_region2d, pt2d);
      }

      /// <summary>
      /// Winding test by quadrants: each edge adds the signed number of quarter turns the vertex
      /// makes around the point. One full turn sums to +4 or -4, depending on orientation. Example:
      /// a square around the point visits quadrants 0, 1, 2, 3 and back to 0, each step +1, total
      /// 4.
      /// </summary>
      private static bool polygonContains(List<UV> polygon, UV point) {
         int current_quadrant = getQuadrant(polygon[0], point);
         int total_delta = 0;
         UV vertex, next_vertex;
         int num_vertices = polygon.Count;
         for (int i = 0; i < num_vertices; i++) {
            vertex = polygon[i];
            // The last vertex pairs with vertex 0, so a polygon that is not closed is still closed
            // implicitly.
            next_vertex = polygon[i + 1 < num_vertices ? i + 1 : 0];
            int next_quadrant = getQuadrant(next_vertex, point);
            int delta = next_quadrant - current_quadrant;
            adjustDelta(ref delta, vertex, next_vertex, point);
            total_delta += delta;
            current_quadrant = next_quadrant;
         }
         // A point outside ends with 0. Only a total of exactly ±4 counts as inside, so a loop
         // that winds twice around the point (±8) is reported as outside.
         return total_delta == 4 || total_delta == -4;
      }

      /// <summary>
      /// Quadrants run counter-clockwise: 0 is upper right, 1 upper left, 2 lower left, 3 lower
      /// right. A vertex level with the point or directly above or below it falls to the left or
      /// lower side, so ties never give a fifth value.
      /// </summary>
      private static int getQuadrant(UV vertex, UV p) {
         if (vertex.U > p.U) {
            return (vertex.V > p.V) ? 0 : 3;
         } else {
            return (vertex.V > p.V) ? 1 : 2;
         }
      }

      //  The x-intercept of the line segment from p to q when evaluated at height y. 
      //  p and q should not be horizontal.
      private static double x_intercept(UV p, UV q, double y) {
         // Only called for a jump of two quadrants, and those edges always change V across p.V, so
         // p.V - q.V is non-zero there.
         Debug.rvt_assert(0.0 != p.V - q.V, "unexpected horizontal segment");
         // Example: p=(0,0), q=(2,2), y=1 gives 2 - (2-1)*(-2/-2) = 1.
         return (q.U - (q.V - y) * ((p.U - q.U) / (p.V - q.V)));
      }

      //  Calculates delta according to the table, given two vertices identifying the start
      //  and end of an edge, and a special crossing count for the point.  
      private static void adjustDelta(ref int delta, UV vertex, UV next_vertex, UV p) {
         // A step of +3 (from 0 to 3) is really one quarter turn clockwise, so it becomes -1, and
         // -3 becomes +1. A step of ±2 jumps to the diagonal quadrant, and which way it turned
         // depends on which side of the point the edge passes.
         switch (delta) {
         case (+3):
            delta = -1;
            break;
         case (-3):
            delta = +1;
            break;
         default:
            if (delta < -1 || delta > 1) {
               //  delta == +2 or -2
               if (x_intercept(vertex, next_vertex, p.V) > p.U) {
                  delta = -delta;
               }
            }
            break;
         }
      }

      /// <summary>
      /// Parity (ray crossing) version for curve boundaries. Any point within tol of a boundary
      /// curve counts as inside, before any plane check is made.
      /// </summary>
      public static bool isPointInPlanarRegion(XYZ pt, IList<Curve> region, XYZ normal = null, double tol = 1e-8) {
         if (pt == null ||
             region == null) {
            throw new ArgumentNullException();
         }

         // test for point on the boundary
         foreach (Curve segment in region) {
            // Every boundary curve must be bound, because Distance and the endpoint tests below
            // need finite curves.
            if (segment == null ||
                !segment.IsBound) {
               throw new ArgumentException("Region boundary contains a null curve or an unbound curve.");
            }

            double curDist = segment.Distance(pt);

            if (Math.isEqual(curDist, 0, tol)) {
               return true;
            }

         }

         XYZ planeNormal = new XYZ();

         if (normal == null) {
            IList<XYZ> planePointsCandidate = null;
            if (region.Count >= 3) {
               List<XYZ> endPoints = new List<XYZ>();
               foreach (Curve crv in region) {
                  endPoints.Add(crv.GetEndPoint(0));
               }
               var uniquePoints = findThreeNoncollinearPoints(endPoints);
               if (uniquePoints != null) {
                  planePointsCandidate = new List<XYZ>() { uniquePoints.Item1, uniquePoints.Item2, uniquePoints.Item3 };
               }
            }
            // If the start points of the curves are all collinear, falls back to the tessellated
            // polygon of the whole region to get the normal.
            if (planePointsCandidate == null || planePointsCandidate.Count <= 2) {
               planePointsCandidate = toPolygon(region);
            }
            if (planePointsCandidate == null || planePointsCandidate.Count <= 2) {
               throw new InvalidOperationException("Failed to calculate the normal of the region plane.");
            }
            planeNormal = GeometryHelper.calculateSurfaceNormal(planePointsCandidate);
         } else {
            planeNormal = normal;
         }
         Debug.rvt_assert(!planeNormal.IsZeroLength());
         if (planeNormal.IsZeroLength()) {
            throw new InvalidOperationException("Failed to calculate the normal of the region plane.");
         }

         // Some vector that must lie in the plane.
         XYZ planeProjection = new XYZ();
         // Crossing the normal with X (or with Y when the normal is along X) gives a vector
         // perpendicular to the normal, so the ray stays in the region's plane.
         if (!GeometryHelper.isParallel(planeNormal, XYZ.BasisX)) {
            planeProjection = planeNormal.CrossProduct(XYZ.BasisX);
         } else {
            planeProjection = planeNormal.CrossProduct(XYZ.BasisY);
         }

         // create a ray along planeProjection from the point pt
         Line ray = Line.CreateBound(pt, pt + planeProjection * 100000);

         // count intersections
         List<double> intersections = new List<double>();
         int uniqueIntersection = 0;

         foreach (Curve cv in region) {
            IntersectionResultArray irArray = new IntersectionResultArray();
            SetComparisonResult scrResult = SetComparisonResult.BothEmpty;

            try {
               scrResult = ray.Intersect(cv, out irArray);
            } catch {
               //Some intersections are not allowed
               Debug.rvt_assert(false);
               continue;
            }

            switch (scrResult) {
            case SetComparisonResult.Disjoint:
               // There is no intersection between the two curves.
               break;
            case SetComparisonResult.Overlap:
               // The ray crosses the curve.
               Debug.rvt_assert(!irArray.IsEmpty);
               foreach (IntersectionResult ir in irArray) {
                  // A hit on a curve end is shared with the neighbouring curve. It is counted only
                  // when pointingSide holds, so one pass through a vertex is not counted twice.
                  if (isCurveVertex(cv, ir.XYZPoint)) {
                     // Only use the first point if we are exactly on a vertex of the curve
                     if (pointingSide(ray, cv, ir.XYZPoint, planeNormal)) {
                        uniqueIntersection++;
                     }
                  } else {
                     double param = ir.UVPoint.U;
                     bool unique = true;
                     // Interior hits with parameters equal within tol are counted once. The
                     // parameters are compared across all curves, not per curve.
                     foreach (double intersection_param in intersections) {
                        if (Math.isEqual(intersection_param, param, tol)) {
                           unique = false;
                           break;
                        }
                     }
                     if (unique) {
                        intersections.Add(param);
                     }
                  }
               }
               break;
            case SetComparisonResult.Subset:
            case SetComparisonResult.Superset:
               Debug.rvt_assert(false);
               break;
            case SetComparisonResult.Equal:
               // The two curves are identical.
               break;
            default:
               Debug.rvt_assert(false);
               break;
            }
         }
         // An odd number of crossings means inside.
         return ((intersections.Count + uniqueIntersection) % 2 != 0);
      }

      private static bool isCurveVertex(Curve curve, XYZ tPoint) {
         for (int i = 0; i < 2; i++) {
            XYZ endPoint = curve.GetEndPoint(i);
            if (endPoint.IsAlmostEqualTo(tPoint)) {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Builds a direction leaving the intersection along cv: the line itself (reversed when the
      /// hit is at its end), or the first or last tessellation chord for other curves. Returns true
      /// when the on-plane angle from the ray to that direction is at most the angle measured back
      /// the other way, that is, at most half a turn.
      /// </summary>
      private static bool pointingSide(Line ray, Curve cv, XYZ cv_pt0, XYZ planeNormal) {
         // Test whether Line pointing to the same side as Curve from the intersection
         Line rayChase;
         if (cv.GetType() == typeof(Line)) {
            if (cv_pt0.IsAlmostEqualTo(cv.GetEndPoint(1))) {
               rayChase = cv.CreateReversed() as Line;
            } else {
               rayChase = cv as Line;
            }
         } else {
            IList<XYZ> tessellatedCurve = cv.Tessellate();
            if (cv_pt0.IsAlmostEqualTo(tessellatedCurve[0])) {
               rayChase = Line.CreateBound(cv_pt0, tessellatedCurve[1]);
            } else {
               rayChase = Line.CreateBound(cv_pt0, tessellatedCurve[tessellatedCurve.Count - 2]);
            }
         }
         double angleTo = ray.Direction.AngleOnPlaneTo(rayChase.Direction, planeNormal);
         double angleBetweenCurveAndReverse = rayChase.Direction.AngleOnPlaneTo(ray.Direction, planeNormal);

         // Compare both angles, if same, then the curve point to the same side as the ray
         if (Math.isLessOrEqual(angleTo, angleBetweenCurveAndReverse)) {
            return true;
         }
         return false;


      }
      /// <summary>
      /// Both endpoints must pass the point test, which counts boundary points as inside. Then any
      /// crossing in the curve's interior that is not a tangential touch of straight pieces makes
      /// the curve count as outside.
      /// </summary>
      public static bool isCurveInPlanarRegion(Curve curve, IList<Curve> region, XYZ normal = null, double tol = 1.0e-8) {
         if (curve == null ||
             region == null) {
            throw new ArgumentNullException();
         }

         if (!curve.IsBound) {
            throw new ArgumentException("Curve must not be unbound.");
         }

         // Use the endpoints of the curve to test whether the curve may
         // lie inside the region. This may also mean that the curve lies outside the region. 
         if (!isPointInPlanarRegion(curve.GetEndPoint(0), region, normal, tol)) {
            return false;
         }
         if (!isPointInPlanarRegion(curve.GetEndPoint(1), region, normal, tol)) {
            return false;
         }

         foreach (Curve cv in region) {
            if (cv == null ||
                !cv.IsBound) {
               throw new ArgumentException("Region boundary contains a null curve or an unbound curve.");
            }

            IntersectionResultArray irArray = new IntersectionResultArray();
            SetComparisonResult scrResult = SetComparisonResult.BothEmpty;

            try {
               scrResult = curve.Intersect(cv, out irArray);
            } catch {
               //Some intersections are not allowed
               Debug.rvt_assert(false);
               continue;
            }

            switch (scrResult) {
            case SetComparisonResult.Disjoint:
               // There is no intersection between the two curves.
               break;
            case SetComparisonResult.Overlap:
               // The curve crosses or touches the boundary curve.
               Debug.rvt_assert(!irArray.IsEmpty);
               foreach (IntersectionResult ir in irArray) {
                  // Hits at the curve's own end parameters are skipped, since the endpoints were
                  // already tested.
                  if (!Math.isEqual(ir.UVPoint.U, curve.GetEndParameter(0), tol)
                      && !Math.isEqual(ir.UVPoint.U, curve.GetEndParameter(1), tol)) {
                     // the curve went in and out of the region
                     Transform tfIn = curve.ComputeDerivatives(ir.UVPoint.U, false);
                     Transform tfOn = cv.ComputeDerivatives(ir.UVPoint.V, false);
                     // A crossing that is not parallel, or where the curve bends, is taken as
                     // leaving the region.
                     if (!GeometryHelper.isParallel(tfIn.BasisX, tfOn.BasisX) || !tfIn.BasisY.IsZeroLength()) {
                        // the curve segment went outside the region 
                        return false;
                     }
                     // two tangential parallel curves may intersect in several points,
                     // which does not necessarily mean that the curve still is in the region.
                  }
               }
               break;
            case SetComparisonResult.Superset:
               Debug.rvt_assert(false);
               break;
            case SetComparisonResult.Subset:
               Debug.rvt_assert(irArray.Size == 1);
               break;
            case SetComparisonResult.Equal:
               // The curve is identical to a boundary curve of the region.
               return true;
            default:
               Debug.rvt_assert(false);
               break;
            }
         }
         return true;
      }

      /// <summary>
      /// Converts a collection of curves to an array of xyz points.
      /// We assume that there is no loop in the curve.
      /// </summary>
      /// <param name="curves">Collection of curves</param>
      public static IList<XYZ> toPolygon(CurveArray curves) {
         if (curves == null) {
            throw new ArgumentNullException();
         }
         return toPolygon(toCurveList(curves));
      }

      /// <summary>
      /// Reorders the curves into a chain, then joins their tessellations. The last point of each
      /// curve is dropped because the next curve starts there. An empty input makes First throw.
      /// </summary>
      public static IList<XYZ> toPolygon(IList<Curve> curves) {
         if (curves == null) {
            throw new ArgumentNullException();
         }

         IList<Curve> allCurves = makeContiguous(curves);
         if (allCurves == null) {
            throw new InvalidOperationException("Curves are not contiguous.");
         }

         List<XYZ> result = new List<XYZ>();
         foreach (Curve curve in allCurves) {
            // Unbound circles are allowed here because Tessellate gives them a full closed point
            // list.
            if (!(curve.IsBound ||
                  isCircle(curve))) {
               throw new InvalidOperationException("Unbound curve found.");
            }
            IList<XYZ> tesselation = curve.Tessellate();
            for (int i = 0; i < tesselation.Count - 1; i++) {
               result.Add(tesselation[i]);
            }
         }

         // only add the last point if the curve isn't closed already
         if (!result.First().IsAlmostEqualTo(result.Last())) {
            result.Add(result.First());
         }

         return result;
      }


      /// <summary>
      /// Converts a collection of curves to an array of xyz points,
      /// which does not form a closed curve.
      /// </summary>
      /// <param name="curves">Collection of curves</param>
      /// <returns>A collection of points.</returns>
      public static IList<XYZ> toPolyline(IList<Curve> curves) {
         if (curves == null) {
            throw new ArgumentNullException();
         }

         IList<Curve> allCurves = makeContiguous(curves);
         if (allCurves == null) {
            throw new ArgumentException();
         }

         List<XYZ> result = new List<XYZ>();
         foreach (Curve curve in allCurves) {
            if (!(curve.IsBound ||
                  isCircle(curve))) {
               throw new InvalidOperationException("Unbound curve found.");
            }
            IList<XYZ> tesselation = curve.Tessellate();
            for (int i = 0; i < tesselation.Count - 1; i++) {
               result.Add(tesselation[i]);
            }
         }

         // only add the last point if the curve isn't closed
         if (!isCircle(allCurves.Last())) {
            result.Add(allCurves.Last().GetEndPoint(1));
         }

         return result;
      }

      /// <summary>
      /// Tests whether a collection of curves is contiguous, i.e. each
      /// curve starts where the previous one ends. Empty collections and
      /// collections with a single curve are considered contiguous.
      /// </summary>
      /// <param name="curves">Enumerable collection of curves to be tested</param>
      public static bool isContiguous(IEnumerable<Curve> curves) {
         if (curves == null) {
            throw new ArgumentNullException();
         }
         IEnumerator<Curve> enumerator = curves.GetEnumerator();
         if (!enumerator.MoveNext()) {
            //empty collections return true
            return true;
         }
         XYZ endFirst;
         XYZ startSecond;
         do {
            endFirst = enumerator.Current.GetEndPoint(1);
            if (!enumerator.MoveNext()) {
               // all curves have been checked
               return true;
            }
            startSecond = enumerator.Current.GetEndPoint(0);
         } while (endFirst.IsAlmostEqualTo(startSecond));
         return false;
      }

      /// <summary>
      /// Create contiguous collection of curves from given collection.
      /// </summary>
      /// <param name="curves">Collection of curves</param>
      /// <returns>If successful a collection of contiguous curves is
      /// returned which are otherwise equal to the curves in the 
      /// parameter list. Otherwise return null.
      /// </returns>
      public static IList<Curve> makeContiguous(IList<Curve> curves, double tol = 1e-9) {
         if (curves == null) {
            throw new ArgumentNullException();
         }
         // Copy given curves over to new array in which it is save to modify
         if (isContiguous(curves)) {
            return new List<Curve>(curves);
         }
         // Reverse the first curve, if necessary, to match the next curve
         // and so forth.
         List<Curve> resultCurves = new List<Curve>();
         foreach (Curve curve in curves) {
            if (!curve.IsBound) {
               throw new InvalidOperationException("Unbound curve found.");
            }

            resultCurves.Add(curve);
         }

         IList<Curve> newCurves = new List<Curve>();
         // The first curve keeps its direction, so it sets the orientation of the whole chain.
         newCurves.Add(curves[0]);
         resultCurves.Remove(curves[0]);

         try {
            while (true) {
               XYZ firstStart = newCurves.First().GetEndPoint(0);
               XYZ secondEnd = newCurves.Last().GetEndPoint(1);
               // Closing stops the growth even when unused curves remain, and then the leftover
               // check returns null.
               if (firstStart.IsAlmostEqualTo(secondEnd, tol)) {
                  break; // The curves now form a closed loop
               }
               Curve attachedCurve = null;
               // Tries in order: start meets the chain's end, end meets the chain's start, then
               // the reversed forms. The first match wins, so at a branch the result depends on
               // input order.
               foreach (Curve addCurve in resultCurves) {
                  XYZ addStart = addCurve.GetEndPoint(0);
                  XYZ addEnd = addCurve.GetEndPoint(1);
                  if (addStart.IsAlmostEqualTo(secondEnd, tol)) {
                     newCurves.Add(addCurve); //attach to end of list
                     attachedCurve = addCurve;
                     break;
                  } else if (addEnd.IsAlmostEqualTo(firstStart, tol)) {
                     newCurves.Insert(0, addCurve); // attach to the front of the list
                     attachedCurve = addCurve;
                     break;
                  } else if (addEnd.IsAlmostEqualTo(secondEnd, tol)) {
                     //add reversed curve to the end of list
                     newCurves.Add(addCurve.CreateReversed());
                     attachedCurve = addCurve;
                     break;
                  } else if (addStart.IsAlmostEqualTo(firstStart, tol)) {
                     //add reversed curve to the front of list
                     newCurves.Insert(0, addCurve.CreateReversed());
                     attachedCurve = addCurve;
                     break;
                  }
               }
               if (attachedCurve != null) {
                  // The original curve is removed, not the reversed copy that was stored.
                  resultCurves.Remove(attachedCurve);
               } else {
                  break;
               }
            }
         } catch (Exception ex) {
            // Creation of contiguous and / or closed collection of curves failed 
            Debug.rvt_assert(false);
            Application.Instance.logError("Creation of contiguous CurveArray failed", ex);
            return null;
         }
         if (resultCurves.Count > 0) {
            // Failed to match all curves to a closed curve, maybe some were overlapping
            return null;
         }

         return newCurves;
      }

      /// <summary>
      /// Needs two or more curves. Returns null when they cannot be chained or when
      /// CurveLoop.Create throws, logging the latter.
      /// </summary>
      public static CurveLoop toCurveLoop(IList<Curve> curves) {
         if (curves == null) {
            throw new ArgumentNullException();
         }
         if (curves.Count <= 1) {
            throw new ArgumentException("At least two input curves expected");
         }
         try {
            IList<Curve> allCurves = makeContiguous(curves);
            if (allCurves == null) {
               return null;
            }
            return CurveLoop.Create(allCurves);

         } catch (Exception ex) {
            Debug.rvt_assert(false);
            Application.Instance.logError("Creation of CurveLop failed", ex);
            return null;
         }
      }


      /// <summary>
      /// Converts CurveArray into List&lt;Curve&gt;
      /// </summary>
      /// <param name="curveArray">Revit CurveArray object</param>
      /// <returns>Curves stored in List object</returns>
      public static IList<Curve> toCurveList(CurveArray curveArray) {
         if (curveArray == null) {
            throw new ArgumentNullException();
         }
         IList<Curve> curveList = new List<Curve>(curveArray.Size);
         foreach (Curve curve in curveArray) {
            curveList.Add(curve);
         }
         return curveList;
      }

      /// <summary>
      /// Converts a collection of xyz points to a contiguous and thus 
      /// closed collection of lines. For example if the input collection 
      /// denotes a rectangle then four lines will be returned.
      /// </summary>
      /// <param name="pts3d">The input collection of points, which is 
      /// expected to have at least two points.</param>
      /// <param name="close">If the last point does not exactly match
      /// the first, should another line from end to start be inserted.
      /// Usually, the collection of points is assumed to describe a closed curve.
      /// </param>
      /// <returns>The lines in the curve and if the pts3d contains a closed
      /// curve, then the last point is equal to the first one. If the two are not equal, then 
      /// another segment will be inserted.
      /// </returns>
      public static IList<Curve> toCurveSet(IList<XYZ> pts3d, bool close = true) {
         if (pts3d.Count < 2) {
            Debug.rvt_assert(false);
            return null;
         }
         if (close &&
             !pts3d.First().IsAlmostEqualTo(pts3d.Last())) {
            pts3d.Add(pts3d.First());
         }

         IList<Curve> result = new List<Curve>();
         for (int i = 0; i < pts3d.Count - 1; i++) {
            Curve curve = Line.CreateBound(pts3d[i], pts3d[i + 1]);
            result.Add(curve);
         }

         return result;
      }

      /// <summary>
      /// Translates every curve by dist along direction, then chains them. Returns null if the
      /// moved curves cannot be chained.
      /// </summary>
      public static CurveLoop moveCurves(IList<Curve> curves, XYZ direction, double dist) {
         IList<Curve> moveCurves = new List<Curve>();
         foreach (Curve crv in curves) {
            moveCurves.Add(OffsetCurve(crv, direction, dist));
         }
         moveCurves = makeContiguous(moveCurves);
         if (moveCurves != null) {
            CurveLoop curveLoop = CurveLoop.Create(moveCurves);
            return curveLoop;
         } else {
            return null;
         }
      }

      public static Curve OffsetCurve(Curve curve, XYZ direction, double offset) {
         // The direction is normalized, so offset is a true distance whatever the length of
         // direction.
         XYZ translate = direction.Normalize() * offset;
         Transform tf = new Transform(Transform.CreateTranslation(translate));
         Curve newCurve = curve.CreateTransformed(tf);

         return newCurve;
      }

      public static IList<Curve> OffsetCurveSet(IList<Curve> curves, XYZ direction, double offset) {
         XYZ translate = direction.Normalize() * offset;
         Transform tf = new Transform(Transform.CreateTranslation(translate));
         IList<Curve> newCurve = new List<Curve>();
         foreach (Curve crv in curves) {
            newCurve.Add(crv.CreateTransformed(tf));
         }

         return newCurve;
      }

      /// <summary>
      /// Returns the same geometry running the other way. For a non-null result the asserts below
      /// check that the endpoints have swapped.
      /// </summary>
      public static Curve reverseCurve(Curve curve) {
         if (curve == null) {
            throw new ArgumentNullException();
         }
         if (!(curve.IsBound ||
               isCircle(curve))) {
            throw new InvalidOperationException("Curve must be bound.");
         }

         Curve reversed = null;
         // clone circle because split start end is stored differently for different arcs
         if (isCircle(curve)) {
            reversed = curve.Clone();
         } else
         if (curve is Line &&
               curve.ApproximateLength > 0.025) {
            reversed = Line.CreateBound(curve.GetEndPoint(1), curve.GetEndPoint(0));
         } else
         if (curve is Arc ||
             curve is Line) {
            // Mirrors across the plane through the midpoint, normal to the tangent there. This
            // swaps the two ends and keeps the shape, because a line or an arc is symmetric about
            // that plane.
            XYZ center = curve.Evaluate(0.5, normalized: true);
            XYZ tanVect = curve.ComputeDerivatives(0.5, normalized: true).BasisX;
            Plane flipPlane = Plane.CreateByNormalAndOrigin(tanVect, center);
            Transform flipTransform = Transform.CreateReflection(flipPlane);
            Curve flippedCurve = curve.CreateTransformed(flipTransform);
            reversed = flippedCurve;
         } else
         if (curve is Ellipse) {
            reversed = curve.CreateReversed();
         } else
         if (curve is HermiteSpline) {
            HermiteSpline levelCurve = curve as HermiteSpline;
            List<XYZ> revPts = new List<XYZ>(levelCurve.ControlPoints);
            revPts.Reverse();
            HermiteSpline revNurbs = null;
            if (levelCurve.Tangents.Count >= 2) {
               HermiteSplineTangents revTangents = new HermiteSplineTangents();
               // New start tangent is the negated old end tangent, and new end tangent is the
               // negated old start tangent. Both are normalized.
               revTangents.StartTangent = (-levelCurve.Tangents[levelCurve.Tangents.Count-1]).Normalize();
               revTangents.EndTangent = (-levelCurve.Tangents[0]).Normalize();
               revNurbs = HermiteSpline.Create(revPts, levelCurve.IsPeriodic, revTangents);
               reversed = revNurbs;
            } else {
               revNurbs = HermiteSpline.Create(revPts, levelCurve.IsPeriodic);
               reversed = revNurbs;
            }
         } else
         if (curve is NurbSpline) {
            NurbSpline nurbSpline = curve as NurbSpline;
            // The control points and weights are reversed. The knots are reversed and mirrored
            // within the same parameter range.
            List<XYZ> revPts = new List<XYZ>(nurbSpline.CtrlPoints);
            revPts.Reverse();
            List<double> weights = new List<double>();
            foreach (double w in nurbSpline.Weights) {
               weights.Add(w);
            }
            weights.Reverse();
            List<double> ks = new List<double>();
            foreach (double k in nurbSpline.Knots) {
               ks.Add(k);
            }
            ks.Reverse();
            double kSum = ks[0] + ks[ks.Count - 1];
            for (int i = 0; i < ks.Count; i++) {
               ks[i] = kSum - ks[i];
            }
            NurbSpline revNurbs = NurbSpline.CreateCurve(nurbSpline.Degree, ks, revPts, weights) as NurbSpline;
            reversed = revNurbs;
         } else {
            throw new NotImplementedException();
         }

         if (reversed != null) {
            Debug.rvt_assert(reversed.GetEndPoint(0).IsAlmostEqualTo(curve.GetEndPoint(1)));
            Debug.rvt_assert(reversed.GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0)));
         }
         return reversed;
      }

      public static bool isCircle(Curve crv) {
         if (crv == null) {
            throw new ArgumentNullException();
         }
         Arc crvArc = crv as Arc;
         if (crvArc == null) {
            return false;
         }
         // An Arc counts as a circle when its length equals 2·π·radius within Math.isEqual's
         // tolerance.
         return Math.isEqual(crvArc.Length, 2 * System.Math.PI * crvArc.Radius);
      }

      /// <summary>
      /// Determines whether the curve intersects the plane.
      /// </summary>
      /// <param name="curve">The curve to be tested for intersection</param>
      /// <param name="plane">Finte length plane to be tested against</param>
      /// <returns>True if parts of the curve lie on both sides of the plane,
      /// or exactly on the plane. False if the curve lies completely on one side
      /// of the plane.
      /// </returns>
      public static bool intersectsPlane(Curve curve, Plane plane) {
         if (curve == null ||
             plane == null) {
            throw new ArgumentNullException();
         }

         // Shortcut to detect small curves
         double length = curve.Length;
         IList<XYZ> tesselate = curve.Tessellate();
         double dist = GeometryHelper.distanceToPlane(plane, tesselate[0]);
         if (Math.isZero(dist)) {
            return true;
         }
         int dirDist = System.Math.Sign(dist);
         // Test remaining control points of curve against plane
         for (int i = 1; i < tesselate.Count; i++) {
            double dist2 = GeometryHelper.distanceToPlane(plane, tesselate[i]);
            // Stops with false once a sample lies farther than the curve length along the positive
            // side. Negative distances never trigger this check.
            if (Math.isLess(length, dist2)) {
               return false; // Distance must be <= curve length, if coplanar
            }
            if (Math.isZero(dist2)) {
               return true;
            }
            // A sign change between the first sample and a later one means the curve crossed the
            // plane.
            if (System.Math.Sign(dist2) != dirDist) {
               return true; // Change of signed distance indicates intersection
            }
         }

         return false;
      }

      /// <summary>
      /// Returns the first hit found: the start point, the end point if it lies on the plane, the
      /// first sample on the plane, or the secant crossing at the first sign change. Returns null
      /// otherwise.
      /// </summary>
      public static XYZ planeIntersection(Curve curve, Plane plane, double tol = 1e-8) {
         if (curve == null || plane == null) {
            throw new ArgumentNullException();
         }
         // Shortcut to detect small curves
         double length = curve.Length;
         IList<XYZ> tesselate = curve.Tessellate();
         double dist = GeometryHelper.distanceToPlane(plane, tesselate[0]);
         if (Math.isAlmostEqualTo(dist, 0.0, tol)) {
            return tesselate[0];
         }
         int dirDist = System.Math.Sign(dist);

         dist = GeometryHelper.distanceToPlane(plane, tesselate.Last());
         if (Math.isAlmostEqualTo(dist, 0.0, tol)) {
            return tesselate.Last();
         }

         // Test remaining control points of curve against plane
         for (int i = 1; i < tesselate.Count; i++) {
            double dist2 = GeometryHelper.distanceToPlane(plane, tesselate[i]);
            if (Math.isLess(length, dist2)) {
               return null; // Distance must be <= curve length, if coplanar
            }
            if (Math.isAlmostEqualTo(dist2, 0.0, tol)) {
               return tesselate[i];
            }
            if (System.Math.Sign(dist2) != dirDist) {
               // Change of signed distance indicates intersection
               // Compute intersection with secants
               return GeometryHelper.intersect(plane, tesselate[i], (tesselate[i - 1] - tesselate[i]).Normalize());
            }
         }
         return null;
      }

      /// <summary>
      /// Collects every plane hit along the tessellation, in order.
      /// </summary>
      public static List<XYZ> findAllplaneIntersection(Curve curve, Plane plane, double tol = 1e-8) {
         if (curve == null || plane == null) {
            throw new ArgumentNullException();
         }

         List<XYZ> intersections = new List<XYZ>();

         // Shortcut to detect small curves
         double length = curve.Length;
         IList<XYZ> tesselate = curve.Tessellate();
         double dist = GeometryHelper.distanceToPlane(plane, tesselate[0]);
         if (Math.isAlmostEqualTo(dist, 0.0, tol)) {
            intersections.Add(tesselate[0]);
         }
         int dirDist = System.Math.Sign(dist);

         // Test remaining control points of curve against plane
         for (int i = 1; i < tesselate.Count; i++) {
            double dist2 = GeometryHelper.distanceToPlane(plane, tesselate[i]);

            // Distance must be <= curve length, if coplanar
            if (Math.isLess(length, dist2)) {
               break;
            }
            bool foundIntersection = false;
            if (Math.isAlmostEqualTo(dist2, 0.0, tol)) {
               intersections.Add(tesselate[i]);
               foundIntersection = true;
            } else if (System.Math.Sign(dist2) != dirDist) {
               // Change of signed distance indicates intersection
               // Compute intersection with secants
               intersections.Add(GeometryHelper.intersect(plane, tesselate[i], (tesselate[i - 1] - tesselate[i]).Normalize()));
               foundIntersection = true;
            }
            if (foundIntersection) {
               // After a hit, skips the next sample and takes the sign from it, so one crossing is
               // not reported again from both sides.
               i++;
               if (i >= tesselate.Count) {
                  break;
               }
               dist = GeometryHelper.distanceToPlane(plane, tesselate[i]);
               dirDist = System.Math.Sign(dist);
            }
         }
         return intersections;
      }

      /// <summary>
      /// Lines only. A line parallel to the plane normal projects to a point, so null is returned.
      /// </summary>
      public static Curve orthoProjectIntoPlane(Curve curve, Plane plane) {
         if (plane == null ||
             curve == null) {
            throw new ArgumentNullException();
         }
         if (!(curve is Line)) {
            throw new ArgumentException("Unsupported curve type.");
         }
         Curve projectedCurve;
         try {
            Line crvLine = (Line)curve;
            if (GeometryHelper.isParallel(crvLine.Direction, plane.Normal)) {
               projectedCurve = null;
            } else {
               if (crvLine.IsBound) {
                  XYZ beginProj = GeometryHelper.orthoProjectIntoPlane(plane, crvLine.GetEndPoint(0));
                  XYZ endProj = GeometryHelper.orthoProjectIntoPlane(plane, crvLine.GetEndPoint(1));
                  projectedCurve = Line.CreateBound(beginProj, endProj);
               } else {
                  XYZ strt = crvLine.Origin;
                  // An unbound line is projected through two points 10 units apart, and its
                  // direction is rebuilt from their images.
                  XYZ strtDir = crvLine.Origin + 10 * crvLine.Direction;
                  XYZ strtProj = GeometryHelper.orthoProjectIntoPlane(plane, strt);
                  XYZ strtDirProj = GeometryHelper.orthoProjectIntoPlane(plane, strtDir);
                  XYZ unprojLine = (strtDirProj - strtProj).Normalize();
                  projectedCurve = Line.CreateUnbound(strtProj, unprojLine);
               }
            }
         } catch (Exception e) {
            Debug.rvt_assert(false);
            Application.Instance.logError("Projection of Line failed.", e);
            projectedCurve = null;
         }
         return projectedCurve;
      }

      /// <summary>
      /// Samples count points evenly in parameter. Bound curves use the normalized range 0..1, and
      /// circles use the raw range 0..2π. Example: count 5 gives steps of 0.25. The clamp stops
      /// rounding from going past the end. Any exception gives an empty list.
      /// </summary>
      public static IList<XYZ> tessellateCurve(Curve curve, int count) {
         if (curve == null) {
            throw new ArgumentNullException();
         }
         if (!(curve.IsBound ||
               isCircle(curve))) {
            throw new ArgumentException();
         }
         if (count <= 1) {
            throw new ArgumentOutOfRangeException();
         }
         try {
            List<XYZ> pts = new List<XYZ>();
            double length = 1;
            bool mode = true;
            if (isCircle(curve)) {
               length = 2 * System.Math.PI;
               mode = false;
            }
            double increment = length / (count - 1);
            for (int i = 0; i < count; i++) {
               double param = increment * i;
               if (Math.isGreater(param, length)) {
                  param = length;
               }

               pts.Add(curve.Evaluate(param, mode));
            }
            Debug.rvt_assert(pts.Count == count);
            return pts;
         } catch (Exception e) {
            Application.Instance.logError("CurveGeometryHelper.tessellateCurve: Unexpected exception.", e);
            return new List<XYZ>();
         }
      }

      /// <summary>
      /// The first two points are kept. The third is the first later point whose direction from
      /// points[1] is non-zero and not parallel to p0→p1. Returns null if no such point exists.
      /// </summary>
      public static Tuple<XYZ, XYZ, XYZ> findThreeNoncollinearPoints(IList<XYZ> points) {
         if (points == null) {
            throw new ArgumentNullException();
         }

         int pointCount = points.Count;

         Debug.rvt_assert(pointCount > 2);
         if (pointCount <= 2) {
            throw new ArgumentException("List must have at least three points");
         }
         XYZ p0 = points[0];
         XYZ p1 = points[1];
         XYZ vec = (p1 - p0).Normalize();
         for (int i = 2; i < pointCount; i++) {
            XYZ tmp = (points[i] - p1).Normalize();
            if (!(tmp.IsZeroLength() || GeometryHelper.isParallel(tmp, vec))) {
               return Tuple.Create(p0, p1, points[i]);
            }
         }
         return null;
      }


      /// <summary>
      /// Skips points outside the XYZ length limits. The second point is taken from the end of the
      /// list, so it is usually far from the first. Returns null when no valid triple exists.
      /// </summary>
      public static Tuple<XYZ, XYZ, XYZ> findPointsDefiningPlane(IList<XYZ> points) {
         if (points == null) {
            throw new ArgumentNullException();
         }

         int pointCount = points.Count;

         Debug.rvt_assert(pointCount > 2);
         if (pointCount <= 2) {
            throw new ArgumentException("List must have at least three points");
         }

         XYZ firstPoint = points.FirstOrDefault(pt => XYZ.IsWithinLengthLimits(pt));
         if (firstPoint == null) {
            return null;
         }
         XYZ secondPoint = points.LastOrDefault(pt => XYZ.IsWithinLengthLimits(pt) && !pt.IsAlmostEqualTo(firstPoint));
         if (secondPoint == null) {
            return null;
         }
         XYZ vec = (secondPoint - firstPoint).Normalize();
         if (vec.IsZeroLength()) {
            return null;
         }

         XYZ thirdPoint = points.FirstOrDefault(pt => XYZ.IsWithinLengthLimits(pt) &&
                                                    !pt.IsAlmostEqualTo(firstPoint) &&
                                                    !GeometryHelper.isParallel((pt - firstPoint).Normalize(), vec));
         if (thirdPoint == null) {
            return null;
         }

         return Tuple.Create(firstPoint, secondPoint, thirdPoint);
      }


      /// <summary>
      /// An unbound arc is split into two bound halves, over 0..π and π..2π. A bound arc is
      /// returned alone in a new list.
      /// </summary>
      public static IList<Curve> splitUnboundArc(Arc arc) {
         if (arc == null) {
            throw new ArgumentNullException();
         }
         List<Curve> retVar = new List<Curve>();
         if (arc.IsBound) {
            retVar.Add(arc);
            return retVar;
         }
         Curve crv = arc.Clone();
         crv.MakeBound(0, System.Math.PI);
         retVar.Add(crv);

         Curve crv2 = arc.Clone();
         crv2.MakeBound(System.Math.PI, 2 * System.Math.PI);
         retVar.Add(crv2);

         return retVar;
      }

      /// <summary>
      /// Fewer than three points gives null. Every weight is 1, and a creation failure is logged
      /// and gives null.
      /// </summary>
      public static NurbSpline createNURBS(List<XYZ> pts) {
         if (pts == null ||
             pts.Count < 3) {
            return null;
         }
         int numOfPts = pts.Count;
         IList<double> weights = new double[numOfPts];
         NurbSpline nurbs = null;
         for (int i = 0; i < numOfPts; i++) {
            weights[i] = 1;
         }

         try {
            nurbs = NurbSpline.CreateCurve(pts, weights) as NurbSpline;
         } catch (Exception) {
            Application.Instance.logError("Cannot create NURBS");
            nurbs = null;
         }

         return nurbs;
      }
      /// <summary>
      /// Fits a cubic through every point. The spacing is centripetal: each step in ss is the
      /// square root of the chord length, so a chord of 4 adds 2. Each span then gets two inner
      /// Bezier-style control points, a third of its parameter span along the end derivatives.
      /// </summary>
      public static Curve interpolateCurve(List<XYZ> pts, NURBSmode mode = NURBSmode.Natural, double eps = 1e-8) {
         if (pts == null || pts.Count < 3) {
            return null;
         }

         int npt = pts.Count;
         double[] ss = new double[npt];
         ss[0] = 0;
         for (var i = 1; i < npt; i++) {
            ss[i] = ss[i - 1] + System.Math.Sqrt((pts[i] - pts[i - 1]).GetLength());
         }
         XYZ[] ds = new XYZ[npt];
         for (var i = 1; i < npt - 1; ++i) {
            var denom1 = ss[i] - ss[i - 1];
            var denom2 = ss[i + 1] - ss[i];
            // Where neighbouring points coincide, ds[i] stays unset.
            if (System.Math.Abs(denom1) < eps || System.Math.Abs(denom2) < eps) {
               continue;
            }
            var denomSum = ss[i + 1] - ss[i - 1];
            // Blends the two chord slopes, weighted by the relative span lengths.
            var t = (ss[i] - ss[i - 1]) / denomSum ;
            ds[i] = (1 - t) / denom1 * (pts[i] - pts[i - 1]) + t / denom2 * (pts[i + 1] - pts[i]);
         }
         ds[0] = calculateEndDerivatives(0, mode, pts, ss, ds);
         ds[npt - 1] = calculateEndDerivatives(1, mode, pts, ss, ds);

         // N data points -> 2 * (N - 1) + 2 CPs, 
         var cpt = (npt - 1) * 2 + 2;
         var nknots = cpt + 3 + 1;
         XYZ[] CPs = new XYZ[cpt];
         double[] knots = new double[nknots];

         // NURBS must go through all the data points
         CPs[0] = pts[0];

         // pad the knots vector with 3 equal values
         for (var i = 0; i < 3; ++i) {
            // knots[3] is never written and keeps 0, which equals ss[0], so the start value
            // appears four times.
            knots[i] = ss[0];
         }

         var c = 0;
         for (var i = 1; i < npt; ++i) {
            double dsend = (ss[i] - ss[i - 1]) / 3;

            // two control points for each data point pair
            c++; CPs[c] = pts[i - 1] + dsend * ds[i - 1];
            knots[c + 3] = ss[i];
            c++; CPs[c] = pts[i] - dsend * ds[i];
            knots[c + 3] = ss[i];
         }

         // NURBS must go through all the data points
         CPs[cpt - 1] = pts[npt - 1];

         // pad the knots vector with 3 equal values
         for (var i = 1; i <= 2; ++i) {
            knots[nknots - i] = ss[npt - 1];
         }
         var ws = new double[cpt];
         for (var i = 0; i < cpt; ++i) {
            ws[i] = 1;
         }

         var iDeg = 4;
         // separate the multiple interior Knots
         if (knots.Length > iDeg * 2) {
            for (var i = iDeg; i < knots.Length - iDeg; i += 2) {
               knots[i] -= 0.001;
               knots[i + 1] += 0.001;
            }
         }
         Curve nurbSpline;
         try {
            nurbSpline = NurbSpline.CreateCurve(3, knots, CPs, ws);
         } catch (Exception e) {
            Application.Instance.logError("Cannot create NURBS\n" + e.Message);
            nurbSpline = null;
         }
         return nurbSpline;
      }
      /// <summary>
      /// Picks the derivative at one end: end 0 for the start, any other value for the end. Natural
      /// uses 1.5·chord/span − 0.5·neighbour derivative. Quadratic and Bessel both use 2·chord/span
      /// − neighbour derivative.
      /// </summary>
      private static XYZ calculateEndDerivatives(int end, NURBSmode mode, List<XYZ> pts, double[] ss, XYZ[] ds) {
         var n = pts.Count;

         // adjacent point indices
         int adj1, adj2, dady;
         if (end == 0) {
            // begin of the curve
            adj1 = 0;
            adj2 = 1;
            dady = 1;
         } else {
            // end of the curve
            adj1 = n - 2;
            adj2 = n - 1;
            dady = n - 2;
         }

         XYZ ddt;
         if (n == 2) {
            double denom = ss[adj2] - ss[adj1];
            ddt = (pts[adj2] - pts[adj1]) / denom;
         } else if (mode.HasFlag(NURBSmode.Natural)) {
            double denom = ss[adj2] - ss[adj1];
            ddt = 1.5 / denom * (pts[adj2] - pts[adj1])
                  - 0.5 * ds[dady];
         } else if (mode.HasFlag(NURBSmode.Quadratic)) {
            double denom = ss[adj2] - ss[adj1];
            ddt = 2 / denom * (pts[adj2] - pts[adj1])
                  - ds[dady];
         } else {
            double denom = ss[adj2] - ss[adj1];
            ddt = 2 / denom * (pts[adj2] - pts[adj1])
                  - ds[dady];
         }
         return ddt;
      }

      /// <summary>
      /// Same layout as the other overload, but the derivative directions come from dir. Their
      /// magnitudes are chord length over spacing, averaged at interior points. Needs dir to have
      /// one entry per point.
      /// </summary>
      public static Curve interpolateCurve(List<XYZ> pts, List<XYZ> dir, double eps = 1e-8) {
         if (pts == null ||
             dir.Count != pts.Count) {
            return null;
         }

         int npt = pts.Count;
         double[] ss = new double[npt];
         ss[0] = 0;
         for (var i = 1; i < npt; i++) {
            ss[i] = ss[i - 1] + System.Math.Sqrt((pts[i] - pts[i - 1]).GetLength());
         }
         XYZ[] ds = new XYZ[npt];
         for (var i = 1; i < npt - 1; ++i) {
            var denom1 = ss[i] - ss[i - 1];
            var denom2 = ss[i + 1] - ss[i];
            if (System.Math.Abs(denom1) < eps ||
                System.Math.Abs(denom2) < eps) {
               // Where neighbouring points coincide, the unit direction is used as it stands.
               ds[i] = dir[i].Normalize();
               continue;
            }
            double t = (pts[i] - pts[i - 1]).GetLength() / denom1 * 0.5 + (pts[i + 1] - pts[i]).GetLength() / denom2 * 0.5;
            ds[i] =  t * dir[i].Normalize();
         }
         Func<int, XYZ> calculateEndDerivatives = end => {
            double denom = end == 0 ? ss[1] - ss[0]  : ss[npt - 1] - ss[npt - 2];
            double numer = end == 0 ? (pts[1] - pts[0]).GetLength() : (pts[npt - 1] - pts[npt - 2]).GetLength();
            double t = numer / denom;
            return t * dir[end == 0 ? 0 : npt - 1].Normalize();
         };
         ds[0] = calculateEndDerivatives(0);
         ds[npt - 1] = calculateEndDerivatives(1);

         int cpt = (npt - 1) * 2 + 2;
         int nknots = cpt + 3 + 1;

         XYZ[] CPs = new XYZ[cpt];
         double[] knots = new double[nknots];

         CPs[0] = pts[0];

         for (int i = 0; i < 3; ++i) {
            knots[i] = ss[0];
         }
         int cpIndex = 0;
         for (int i = 1; i < npt; ++i) {
            var dsend = (ss[i] - ss[i - 1]) / 3;

            ++cpIndex; CPs[cpIndex] = pts[i - 1] + dsend * ds[i - 1];
            knots[cpIndex + 3] = ss[i];
            ++cpIndex; CPs[cpIndex] = pts[i] - dsend * ds[i];
            knots[cpIndex + 3] = ss[i];

         }

         CPs[cpt - 1] = pts[npt - 1];

         for (var i = 1; i <= 2; ++i) {
            knots[nknots - i] = ss[npt - 1];
         }

         IList<double> ws = new double[cpt];
         for (var i = 0; i < cpt; ++i) {
            ws[i] = 1.0;
         }

         // separate the multiple interior Knots
         int iDeg = 4;
         if (knots.Length > iDeg * 2) {
            for (var i = iDeg; i < knots.Length - iDeg; i += 2) {
               knots[i] -= 0.001;
               knots[i + 1] += 0.001;
            }
         }
         Curve curve;
         try {
            curve = NurbSpline.CreateCurve(3, knots, CPs, ws);
         } catch (Exception e) {
            Application.Instance.logError("Cannot create NURBS\n" + e.Message);
            curve = null;
         }

         return curve;
      }

      #region Curve simplification

      /// <summary>
      /// Simplifies a Curve by reducing the number of points on a Polyline. 
      /// This uses the Ramer Douglas Peucker algorithm, a recursive algorithm 
      /// to simplify a polyline into points that follow the rough outline of the Polyline, usually with fewer points.
      /// </summary>
      public static IList<Curve> Simplify(IList<Curve> curves, double tol) {
         if (curves.Count <= 1) {
            return curves;
         }

         IList<ConnectedCurves> blend = new List<ConnectedCurves>();
         ConnectedCurves current = null;
         foreach (Curve crv in curves) {
            if (crv is Arc) {
               if (!(current is ConnectedArcs)) {
                  // The first Add puts a null group into the list, which the Where below filters
                  // out.
                  blend.Add(current);
                  current = new ConnectedArcs();
               }
            } else {
               if (!(current is ConnectedLines)) {
                  blend.Add(current);
                  current = new ConnectedLines();
               }
            }
            current.Add(crv);
         }
         blend.Add(current);

         return blend.Where(o => o != null).SelectMany(o => o.Simplify(tol)).ToList();
      }

      /// <summary>
      /// Reduces the tessellation and then refits a Quadratic-mode spline through the kept points,
      /// using tol as the fit's epsilon. Fewer than three kept points give null.
      /// </summary>
      public static Curve Simplify(Curve curve, double tol) {
         var pts = RamerDouglasPeukerReduction(curve.Tessellate(), tol);
         // Create a curve by interpolating the remaining points
         var interpolated = interpolateCurve(pts.ToList(), NURBSmode.Quadratic, tol);
         return interpolated;
      }


      private abstract class ConnectedCurves {
         protected IList<Curve> Curves { get; } = new List<Curve>();

         public abstract IList<Curve> Simplify(double tolerance);

         public void Add(Curve curve) {
            Curves.Add(curve);
         }
      }

      private sealed class ConnectedArcs : ConnectedCurves {
         public override IList<Curve> Simplify(double tolerance) {
            return Curves;
         }
      }

      private sealed class ConnectedLines : ConnectedCurves {
         public override IList<Curve> Simplify(double tolerance) {
            if (Curves.Count <= 1) {
               return Curves;
            }
            // Treats the run as one polyline of start points plus the last end point, so each
            // curve is expected to start where the previous one ends.
            var tessellated = Curves.Select(o => o.GetEndPoint(0)).ToList();
            tessellated.Add(Curves.Last().GetEndPoint(1));
            IList<XYZ> reduced = RamerDouglasPeukerReduction(tessellated, tolerance);
            return toCurveSet(reduced, false);
         }
      }

      /// <summary>
      /// Simplifies a collection of points into a similar collection with fewer points.
      /// </summary>
      /// <param name="points">The initial points of a polyline.</param>
      /// <param name="tolerance">The distance from a Polyline the points in the result will be.</param>
      /// <returns>A collection of <paramref name="points"/> that lie on the approximated Polyline.</returns>
      /// <remarks>
      /// The tolerance value should be the desired distance from a line; in other words, 
      /// the line will be simplified until each point is closer than the given tolerance.
      /// </remarks>
      public static IList<XYZ> RamerDouglasPeukerReduction(IList<XYZ> points, double tolerance) {
         if (points == null || points.Count < 3) {
            return points;
         }

         int firstPoint = 0;
         int lastPoint = points.Count - 1;         
         var pointIndexsToKeep = new List<int> { firstPoint, lastPoint };

         // remove duplicate points for Reduction, if they exist
         while (points[firstPoint].Equals(points[lastPoint])) {
            lastPoint--;
         }

         Reduct(points, firstPoint, lastPoint, tolerance, ref pointIndexsToKeep);

         var returnPoints = new List<XYZ>();
         pointIndexsToKeep.Sort();
         foreach (int index in pointIndexsToKeep) {
            returnPoints.Add(points[index]);
         }

         return returnPoints;
      }

      /// <summary>
      /// Recurses on the left part and loops on the right part. Each split point is added once,
      /// because the range then restarts from it.
      /// </summary>
      private static void Reduct(IList<XYZ> points, int firstPoint, int lastPoint, double tolerance, ref List<int> pointIndexsToKeep) {
         while (true) {
            double maxDistance = 0;
            int indexFarthest = 0;

            for (int i = firstPoint; i < lastPoint; i++) {
               double distance = PerpDist(points[firstPoint], points[lastPoint], points[i]);
               if (distance > maxDistance) {
                  maxDistance = distance;
                  indexFarthest = i;
               }
            }

            // Stops when nothing exceeds the tolerance. indexFarthest 0 means no point had a
            // positive distance.
            if (!(maxDistance > tolerance) || indexFarthest == 0) {
               return;
            }
            pointIndexsToKeep.Add(indexFarthest);

            Reduct(points, firstPoint, indexFarthest, tolerance, ref pointIndexsToKeep);
            firstPoint = indexFarthest;
         }
      }

      private static double PerpDist(XYZ point1, XYZ point2, XYZ point) {
         // With a baseline shorter than 1e-6, the plain distance to point1 is used instead of the
         // distance to a line.
         if (point2.DistanceTo(point1) <= 1e-6) {
            return point.DistanceTo(point1);
         }
         var line = Line.CreateUnbound(point1, point2 - point1);
         return line.Distance(point);
      }
      #endregion Curve simplification

      /// <summary>
      /// Mode flags to control the way in which a curve is created.
      /// </summary>
      [Flags]
      public enum NURBSmode {
         Bessel = 0,
         Quadratic = 1,
         Natural = 2,
      }
   }
}
