/*
 * Collects the point, line and area loads that act on a given model element, as seen in a given 3D
 * view. A candidate set is first narrowed with Revit filters: the load classes, a padded bounding
 * box around the element and its analytical model, and selectability in the view. Each candidate
 * that is visible, and whose load case is visible, is then accepted in one of two ways. Either it
 * is hosted on the element's analytical model, or rays cast through a ReferenceIntersector around
 * its points, edges and force directions show that it touches the element's mesh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Utils;
using Autodesk.Revit.UI.Selection;
using Math = System.Math;

namespace BrareRio.Analysis
{
    public class LoadsAtElementCollector
    {
        private UIDocument _uidoc;
        private Document _doc;
        private View3D _view3D;
        /// <summary>
        /// Built once in the constructor; it matches PointLoad, LineLoad or AreaLoad elements.
        /// </summary>
        private LogicalOrFilter _loadTypeFilter;

        public LoadsAtElementCollector(UIDocument uidoc, View3D view3D)
        {
            if (uidoc == null || view3D == null)
            {
                throw new ArgumentNullException("UIDocument and View3D mandatory!");
            }

            this._uidoc = uidoc;
            this._doc = uidoc.Document;
            this._view3D = view3D;

            IList<ElementFilter> filterList = new List<ElementFilter>(3);
            filterList.Add(new ElementClassFilter(typeof(PointLoad)));
            filterList.Add(new ElementClassFilter(typeof(LineLoad)));
            filterList.Add(new ElementClassFilter(typeof(AreaLoad)));

            this._loadTypeFilter = new LogicalOrFilter(filterList);
        }
        /// <summary>
        /// Returns an empty list for an analytical model id, an element with no analytical model,
        /// or an element without a bounding box. Loads hosted on some other element are rejected
        /// without any geometric test. Only unhosted loads go through the ray checks.
        /// </summary>
        public List<ElementId> GetAdjacentLoads(ElementId elemId)
        {
            List<ElementId> loadIdList = new List<ElementId>();
            Element element = this._doc.GetElement(elemId);
            if (element is AnalyticalModel)
            {
                return loadIdList;
            }
            ElementId analyticalId = element.GetAnalyticalModelId();
            if (analyticalId == ElementId.InvalidElementId)
            {
                return loadIdList;
            }

            // Passing null as the view requests the model bounding box rather than a view-specific
            // one.
            BoundingBoxXYZ boundingBox = element.get_BoundingBox(null);
            if (boundingBox == null)
            {
                return loadIdList;
            }
            Outline outlineOfSlab = new Outline(boundingBox.Min, boundingBox.Max);

            Element analytical = this._doc.GetElement(analyticalId);
            BoundingBoxXYZ boundingBoxSlabEdge = analytical?.get_BoundingBox(null);
            if (boundingBoxSlabEdge != null)
            {
                outlineOfSlab.AddPoint(boundingBoxSlabEdge.Min);
                outlineOfSlab.AddPoint(boundingBoxSlabEdge.Max);
            }
            // The combined box of the physical and analytical element is padded by 1.0 on every
            // axis, so loads sitting slightly off the element still reach the ray tests.
            double eps = 1.0;
            XYZ eps3D = new XYZ(eps, eps, eps);
            outlineOfSlab.MaximumPoint = outlineOfSlab.MaximumPoint.Add(eps3D);
            outlineOfSlab.MinimumPoint = outlineOfSlab.MinimumPoint.Subtract(eps3D);

            BoundingBoxIntersectsFilter bbIntersections = new BoundingBoxIntersectsFilter(outlineOfSlab);
            SelectableInViewFilter selectionFilter = new SelectableInViewFilter(this._doc, this._view3D.Id);
            LogicalAndFilter bboxAndSelectable = new LogicalAndFilter(bbIntersections, selectionFilter);
            LogicalAndFilter filter = new LogicalAndFilter(this._loadTypeFilter, bboxAndSelectable);

            FilteredElementCollector collector = new FilteredElementCollector(this._doc, this._view3D.Id);
            IList<Element> loads = collector.WherePasses(filter).ToElements();

            LoadsVisibilityChecker visibleLC = new LoadsVisibilityChecker(this._doc, this._view3D);

            // For a flat analytical surface, the snap distance is widened by the gap between the
            // physical top and the analytical plane. For example, a slab top at Z 10 with its
            // analytical plane at Z 9.5 gives 0.05 + 0.5 = 0.55.
            double? snapDist = 0.05;
            if (analytical is AnalyticalModelSurface && Math.Abs(boundingBoxSlabEdge.Max.Z - boundingBoxSlabEdge.Min.Z) < 0.1)
            {
                snapDist = snapDist + Math.Abs(boundingBox.Max.Z - boundingBoxSlabEdge.Min.Z);
            }

            foreach (Element eachLoad in loads)
            {
                LoadBase currentLoad = eachLoad as LoadBase;
                if (currentLoad != null && eachLoad.Category.get_Visible(this._view3D) && visibleLC.IsVisible(currentLoad))
                {
                    // A hosted load is accepted only when its host is this element's analytical
                    // model.
                    bool result = (currentLoad.HostElementId != ElementId.InvalidElementId && currentLoad.HostElementId == analyticalId);
                    
                    if (!result && currentLoad.HostElementId == ElementId.InvalidElementId)
                    {
                        ReferenceIntersector ri = null;
                        // The ray target is the physical element when model categories and its
                        // category are shown in the view; otherwise the analytical element is
                        // targeted.
                        if (!this._view3D.AreModelCategoriesHidden && !this._view3D.GetCategoryHidden(element.Category.Id))
                        {
                            ri = new ReferenceIntersector(elemId, FindReferenceTarget.Mesh, this._view3D);
                        }
                        else
                        {
                            ri = new ReferenceIntersector(analyticalId, FindReferenceTarget.Mesh, this._view3D);
                        }

                        if (currentLoad is PointLoad)
                        {
                            PointLoad pn = currentLoad as PointLoad;
                            // Point loads with a nonzero force are tested first. Stick models use
                            // a 0.1 projection onto their analytical curves; other elements, or a
                            // failed projection, fall back to a ray along the force with the snap
                            // distance.
                            if (!pn.ForceVector.IsZeroLength())
                            {
                                if (analytical is AnalyticalModelStick)
                                {
                                    // Test with geometry of analytic element for 1D elements because the reference intersector apparently can not detect the mesh of 1D elements.
                                    Options options = new Options { ComputeReferences = true, DetailLevel = ViewDetailLevel.Medium };
                                    GeometryElement geomElem = analytical.get_Geometry(options);
                                    var curveList = geomElem.Where(g => g is Curve).Cast<Curve>();
                                    foreach (Curve bar in curveList)
                                    {
                                        var intresult = bar.Project(pn.Point);
                                        if (intresult != null && intresult.Distance < 0.1)
                                        {
                                            result = true;
                                            break;
                                        }
                                    }
                                }

                                if (!result)
                                {
                                    result = HasTouch2(ri, pn.Point, pn.ForceVector, snapDist);
                                }
                            }
                            // The vertical rays down and then up use no snap distance, so the hit
                            // must lie within 0.00001 of the load point.
                            if (!result)
                            {
                                result = HasTouch(ri, pn.Point, XYZ.BasisZ.Negate());
                            }
                            if (!result)
                            {
                                result = HasTouch(ri, pn.Point, XYZ.BasisZ);
                            }
                        }
                        else if (currentLoad is LineLoad)
                        {
                            LineLoad ln = currentLoad as LineLoad;
                            Curve loadline = ln.GetCurve();
                            // Each end of the load line is tried along its own force vector,
                            // skipping zero forces. Both ends are then tried straight down with
                            // the tight default tolerance.
                            if (!ln.ForceVector1.IsZeroLength())
                            {
                                result = HasTouch(ri, loadline.GetEndPoint(0), ln.ForceVector1, snapDist);
                            }
                            if (!result && !ln.ForceVector2.IsZeroLength())
                            {
                                result = HasTouch(ri, loadline.GetEndPoint(1), ln.ForceVector2, snapDist);
                            }
                            if (!result)
                            {
                                result = HasTouch(ri, loadline.GetEndPoint(0), XYZ.BasisZ.Negate());
                            }
                            if (!result)
                            {
                                result = HasTouch(ri, loadline.GetEndPoint(1), XYZ.BasisZ.Negate());
                            }

                            if (!result)
                            {
                                // As a last resort, the tessellated load line is shifted by
                                // 0.00001 along the first nonzero force, or along -Z, and each
                                // segment is cast as a ray. A hit inside any segment accepts the
                                // load.
                                IList<XYZ> pointsOnLine = loadline.Tessellate();
                                if (!ln.ForceVector1.IsZeroLength())
                                {
                                    result = HasStrike(ri, pointsOnLine, ln.ForceVector1.Normalize() * 0.00001);
                                }
                                else if (!ln.ForceVector2.IsZeroLength())
                                {
                                    result = HasStrike(ri, pointsOnLine, ln.ForceVector2.Normalize() * 0.00001);
                                }
                                if (!result)
                                {
                                    result = HasStrike(ri, pointsOnLine, XYZ.BasisZ.Negate() * 0.00001);
                                }
                            }
                        }
                        else if (currentLoad is AreaLoad)
                        {
                            AreaLoad al = currentLoad as AreaLoad;

                            // Each edge of every loop is tried in turn. First its start point is
                            // cast along ForceVector1 when that force is nonzero, then its
                            // tessellated polyline is lowered by 0.00001 along -Z. The first hit
                            // ends both loops.
                            foreach (CurveLoop loop in al.GetLoops())
                            {
                                foreach (Curve edge in loop)
                                {
                                    result = !al.ForceVector1.IsZeroLength();
                                    if (result) 
                                    {
                                        // Method 1.
                                        result = HasTouch(ri, edge.GetEndPoint(0), al.ForceVector1, snapDist);
                                    }
                                    if (!result)
                                    {
                                        // Alternative method 2
                                        result = HasStrike(ri, edge.Tessellate(), XYZ.BasisZ.Negate() * 0.00001);
                                    }
                                    if (result)
                                    {
                                        break;
                                    }
                                }
                                if (result)
                                {
                                    break;
                                }
                            }

                            // The final test fans chords from each loop's first vertex to every
                            // later edge start, lowered by 0.00001. A hit closer than the chord
                            // length means the element lies inside the loaded area.
                            if (!result)
                            {
                                XYZ subDepth = XYZ.BasisZ.Negate() * 0.00001;
                                foreach (CurveLoop loop in al.GetLoops())
                                {
                                    XYZ startpoint = loop.First().GetEndPoint(0).Add(subDepth);

                                    foreach (Curve edge in loop.Skip(1))
                                    {
                                        XYZ endpoint = edge.GetEndPoint(0).Add(subDepth);
                                        XYZ proj = endpoint - startpoint;
                                        ReferenceWithContext rc = ri.FindNearest(startpoint, proj);

                                        if (rc != null && rc.Proximity < proj.GetLength())
                                        {
                                            result = true;
                                            break;
                                        }
                                    }
                                    if (result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (result)
                    {
                        loadIdList.Add(eachLoad.Id);
                    }
                }
            }
            return loadIdList;
        }

        /// <summary>
        /// The ray starts snapDist behind the emitter and runs along rayDirection. The nearest hit
        /// must then lie within snapDist of the emitter. For example, with snapDist 0.05 and a
        /// downward ray from (0,0,0), the cast starts at (0,0,0.05), and a hit at (0,0,-0.02)
        /// passes. Without snapDist the ray starts at the emitter and the tolerance is 0.00001.
        /// </summary>
        private static bool HasTouch(ReferenceIntersector ri, XYZ rayEmitter, XYZ rayDirection, double? snapDist = null)
        {
            double? _spanDist = snapDist ?? 0.00001; // Default snap distance 0.00001.
            XYZ checkData = rayEmitter;
            if (snapDist != null)
            {
                checkData = rayEmitter - (rayDirection.Normalize().Multiply(snapDist.Value));
            }
            // Find the closest point.
            var rcList = ri.FindNearest(checkData, rayDirection);

            if (rcList != null)
            {
                Reference closestTarget = rcList.GetReference();
                double proximity = closestTarget.GlobalPoint.DistanceTo(rayEmitter);

                return closestTarget.GlobalPoint.IsAlmostEqualTo(rayEmitter, _spanDist.Value);
            }
            return false;
        }

        /// <summary>
        /// This is tried from half the snap distance behind the emitter along the direction, then
        /// from half ahead against it. The first hit found must lie within the snap distance of the
        /// emitter.
        /// </summary>
        private static bool HasTouch2(ReferenceIntersector ri, XYZ rayEmitter, XYZ rayDirection, double? snapDist = null) 
        {
            double? _spanDist = snapDist ?? 0.00001; // Default snap distance 0.00001.
            XYZ dir = rayDirection.Normalize().Multiply(_spanDist.Value * 0.5);

            var rcListAbove = ri.FindNearest(rayEmitter.Subtract(dir), rayDirection);

            if (rcListAbove == null)
            {
                rcListAbove = ri.FindNearest(rayEmitter.Add(dir), rayDirection.Negate());
            }

            // Alternative method
            if(rcListAbove == null)
            { 
                // When neither short ray hits, rays are cast from 10 units behind along the
                // direction and from 10 units ahead against it. A hit by both returns true,
                // whatever the distances.
                double depth = 10.0;

                XYZ dirBelow = rayDirection.Normalize().Multiply(depth);
                XYZ checkData = rayEmitter.Subtract(dirBelow);

                XYZ dirAbove = rayDirection.Normalize().Multiply(depth);
                XYZ checkInvert = rayEmitter.Add(dirAbove);

                var rcList = ri.FindNearest(checkData, rayDirection);

                if (rcList != null)
                {
                    Reference closestTarget = rcList.GetReference();
                    double proximity = closestTarget.GlobalPoint.DistanceTo(rayEmitter);

                    var rcList2 = ri.FindNearest(checkInvert, rayDirection.Negate());
                    if(rcList2 != null)
                    { 
                        Reference closestTarget2 = rcList2.GetReference();

                        double proximity2 = closestTarget.GlobalPoint.DistanceTo(rayEmitter);

                        double proof = proximity + proximity2;

                        return true;
                    }
                }
            }

            if (rcListAbove != null)
            {
                return rcListAbove.GetReference().GlobalPoint.IsAlmostEqualTo(rayEmitter, _spanDist.Value);
            }

            return false;
        }
        /// <summary>
        /// Each tessellated point is shifted by submersionDepth, and a ray is cast from each point
        /// toward the next. A hit nearer than the segment length means the segment crosses the
        /// target mesh. The list needs at least one point, because First throws on an empty
        /// sequence.
        /// </summary>
        private static bool HasStrike(ReferenceIntersector ri, IList<XYZ> polyline, XYZ submersionDepth)
        {
            XYZ startpoint = polyline.First().Add(submersionDepth);

            foreach (XYZ endpoint in polyline.Skip(1))
            {
                XYZ newEndpoint = endpoint.Add(submersionDepth);
                XYZ delta = newEndpoint - startpoint;
                var rc = ri.FindNearest(startpoint, delta);
                if(rc != null && rc.Proximity < delta.GetLength())
                {
                    return true;
                }
                startpoint = newEndpoint;
            }

            return false;
        }
    }
}
