/*
 * Builds lists of structural area boundary exportables and reads the structural thickness of
 * compound layer structures. Boundaries come either from a plain list of curves, or from the edges
 * of the solids in an analytical model's geometry. In the second case, curves that the solids did
 * not cover are added afterwards. Edges and curves are matched to optional per-edge ESA properties
 * by the stable string form of their geometry reference. The helpers keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Exportables;
using BrareRio.Analysis.Properties;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    static class ExportHelper
    {
        /// <summary>
        /// Wraps each curve of the list in a StructuralAreaBoundary for the given element, with no
        /// per-edge properties. It throws ExportableException when fewer than three curves are
        /// given, because an area needs at least three outer edges.
        /// </summary>
        public static IList<IExportable> ExportCurvesOfArea(IList<Curve> cArr, Element elem)
        {
            List<IExportable> boundaries = new List<IExportable>();

            XYZ prevPoint = new XYZ();
            bool firstIteration = true;
            
            // Export curves to ESA properties of area
            int cnt = 0;
            foreach (Curve eachCurve in cArr)
            {
                // firstIteration is never reassigned, so every boundary created here gets the same
                // true flag in that position.
                boundaries.Add(new StructuralAreaBoundary(elem, eachCurve, firstIteration, null));
                cnt++;
            }

            if (cnt < 3 || boundaries.Count < 3)
            {
                throw new ExportableException("Area has less than 3 outer edges.", elem.Id);
            }

            return boundaries;
        }

        /// <summary>
        /// Walks the model's geometry at fine detail with references computed. Each referenced edge
        /// of every solid face becomes a boundary flagged as outer or inner by its loop. When
        /// area_data is given, the matching edge properties are attached. A null model throws
        /// before the try block, so that exception reaches the caller.
        /// </summary>
        public static IList<IExportable> getBoundariesFromAnalyticalSurface(AnalyticalModel model, ESAreaProperties area_data = null)
        {
            if (model == null)
            {
                throw new ArgumentNullException();
            }

            // Any exception inside this block is logged and swallowed, and the method then returns
            // an empty list instead of partial results.
            try
            {
                Element uniqueElement = DocumentHelper.getElement(model.Document, model.GetElementId());

                Debug.rvt_assert(uniqueElement != null);

                List<IExportable> boundaries = new List<IExportable>();
                List<XYZ> exported = new List<XYZ>();
                int cnt = 0;

                Options curveOptions = new Options();
                curveOptions.ComputeReferences = true;
                curveOptions.DetailLevel = ViewDetailLevel.Fine;

                GeometryElement geomElem = model.get_Geometry(curveOptions);

                foreach (GeometryObject gO in geomElem)
                {

                    if (gO is Solid)
                    {
                        Solid gOSolid = gO as Solid;

                        foreach (Face face in gOSolid.Faces)
                        {
                            int edgeLoopIdx = 0;
                            // The flags come back in the same order as face.EdgeLoops, so
                            // edgeLoopIdx must advance exactly once per loop to keep each loop
                            // paired with its own flag.
                            var orientations = GeometryHelper.classifyEdgeLoops(face); // More expensive: Use only once

                            foreach (EdgeArray edgeArray in face.EdgeLoops)
                            {
                                bool isOuterEdgeLoop = orientations[edgeLoopIdx++];
                                foreach (Edge edge in edgeArray)
                                {
                                    if (edge.Reference != null)
                                    {
                                        Curve edgeCurve = edge.AsCurve();

                                        if (edgeCurve != null)
                                        {
                                            // The stable representation is the key into
                                            // area_data.edges. The curve midpoint stored next lets
                                            // the fallback pass recognise free curves that
                                            // duplicate an edge already exported.
                                            String key = edge.Reference.ConvertToStableRepresentation(model.Document);

                                            exported.Add(edgeCurve.Evaluate(0.5, true));
                                            if (area_data != null)
                                            {
                                                var area_edge_data = new ESAreaEdgeProperties();
                                                area_data.edges.TryGetValue(key, out area_edge_data);
                                                boundaries.Add(new StructuralAreaBoundary(uniqueElement, edgeCurve, isOuterEdgeLoop, area_edge_data));
                                            }
                                            else
                                            {
                                                boundaries.Add(new StructuralAreaBoundary(uniqueElement, edgeCurve, isOuterEdgeLoop, null));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        continue;
                    }

                    // Free curves are only counted in this pass; they are exported later, and only
                    // if the solids produced fewer edges than there are curves.
                    if (gO is Curve)
                    {
                        cnt++;
                    }
                }

                // Fallback if geometry not supported for areas, then export only Curve elements.
                if (exported.Count < cnt)
                {
                    // Free curves count as outer edges only when no solid edge was exported at
                    // all; otherwise they are treated as inner.
                    bool isOuterEdge = false;
                    if (exported.Count == 0)
                    {
                        isOuterEdge = true;
                    }

                    foreach (GeometryObject gO in geomElem)
                    {
                        Curve curveToCheck = gO as Curve;
                        if (curveToCheck != null)
                        {
                            XYZ xmid = curveToCheck.Evaluate(0.5, true);

                            // A curve is skipped when its midpoint lies within 0.0001 of any
                            // exported edge midpoint. For example, a curve with midpoint (2, 3, 0)
                            // is dropped if a solid edge had midpoint (2, 3.00005, 0).
                            if (!exported.Exists(x => x.IsAlmostEqualTo(xmid, 0.0001)))
                            {
                                String key = curveToCheck.Reference.ConvertToStableRepresentation(model.Document);
                                if (area_data != null)
                                {
                                    var area_edge_data = new ESAreaEdgeProperties();
                                    area_data.edges.TryGetValue(key, out area_edge_data);
                                    boundaries.Add(new StructuralAreaBoundary(uniqueElement, curveToCheck, isOuterEdge, area_edge_data));
                                }
                                else
                                {
                                    boundaries.Add(new StructuralAreaBoundary(uniqueElement, curveToCheck, isOuterEdge, null));
                                }
                            }
                        }
                    }
                }

                return boundaries;
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("getBoundariesFromAnalyticalSurface(): Unexpected exception.", e);
            }

            return new List<IExportable>();
        }

        public static double getStructuralWidthOfCompound(CompoundStructure compound)
        {
            if (compound == null)
            {
                throw new ArgumentNullException();
            }

            // The layer at StructuralMaterialIndex wins when the index is set. Otherwise the first
            // layer whose function is Structure is used, and failing both, the total width. For
            // example, with layers 0.05 finish, 0.6 structure and 0.02 finish and no index, the
            // result is 0.6.
            if (compound.StructuralMaterialIndex >= 0)
            {
                return compound.GetLayerWidth(compound.StructuralMaterialIndex);
            }
            else
            {
                foreach (CompoundStructureLayer layer in compound.GetLayers())
                {
                    if (layer.Function == MaterialFunctionAssignment.Structure)
                    {
                        return layer.Width;
                    }
                }
            }
            // fallback, total width
            return compound.GetWidth();
        }
    }
}
