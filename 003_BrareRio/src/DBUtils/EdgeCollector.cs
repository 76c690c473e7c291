using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.Utils;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Collects the edges of every Solid in a GeometryElement. Instances are searched only when the
    /// current level yields no edges.
    /// </summary>
    public class EdgeCollector : GeometryObjectCollector
    {
        public EdgeCollector()
        {

        }

        protected override IList<GeometryObject> subCollectGeometryObjects(GeometryElement geometryElement)
        {
            // Only Solid edges count here; loose curves are not collected and do not stop the
            // descent into instances.
            var edges = collectEdges(geometryElement);

            // If no Edges, Curves, or Curve-Boundaries are in the geometry
            // we need to check if the GeometryElement is an instance containing
            // non standalone Edges, Curves, and Boundaries.
            // In this case we need the SymbolGeometry of the Instance, so we collect
            // those as well.
            // Otherwise there would be no Edges and Co.
            if (edges.Count == 0 && getCollectSymbolGeometryIfStandalone())
            {
                // Once any solid at this level has an edge, nested instances are ignored. An
                // element mixing its own solids with instances returns only its own edges.
                foreach (var geo in geometryElement)
                {
                    var geoInstance = geo as GeometryInstance;
                    if (geoInstance != null)
                    {
                        GeometryElement geoInstanceSymbol = null;

                        // UseInstanceGeometry takes precedence over the symbol-to-instance
                        // conversion when both are set.
                        if (this.UseInstanceGeometry)
                        {
                            geoInstanceSymbol = geoInstance.GetInstanceGeometry();
                        }
                        else if (getConvertFromSymbolToInstanceCoordinates())
                        {
                            // We need to check if the GeoemtryInstance has a transform that has
                            // only rotation and reduced scaling.
                            // When in family editor, the GeometryInstance has a transformation
                            // that is always applied. Only the non-symbol geometry only contains
                            // the transformed geometry. When requesting the Symbol geometry,
                            // the geometry without transformation will be returned. For rotations
                            // this is no problem, as they can be undone by applying the inverse
                            // transformation. A translation was never applied, so it is also not a
                            // problem. But a scale has been applied. This scale cannot be undone 
                            // by applying the inverse. The projected geometry will be off.
                            // An example where this shows is rb51 (symbol received has incorrect
                            // dimensions).
                            // To avoid this we need to receive the geometry with the 
                            // transformation applied. Revit will take take of the dimensions during
                            // transformation. But it will keep the symbol geometry.
                            // In normal context we want to calculate all geometry of instanced
                            // elements in model coordinates, but in a family editor we want
                            // the Symbol geometry, but transformed to instance coordinates.
                            // This flag is especially useful when using symbol geometry in another
                            // (non native) context. For example when trying to snap an instance
                            // in family editor with another instance in family editor & therefore
                            // there are two transformations, as both instances are in symbol
                            // coordinates.
                            geoInstanceSymbol = geoInstance.GetSymbolGeometry(geoInstance.Transform);
                        }
                        else
                        {
                            geoInstanceSymbol = geoInstance.GetSymbolGeometry();
                        }

                        // The recursion applies the same rules at every nesting depth, appending
                        // after this level's edges.
                        edges.AddRange(subCollectGeometryObjects(geoInstanceSymbol));
                    }
                }
            }

            return edges;
        }

        /// <summary>
        /// Checks all GeometryObjects in geometry and adds those which can
        /// be saved as Edges.
        /// </summary>
        private List<GeometryObject> collectEdges(GeometryElement geoElem)
        {
            var edges = new List<GeometryObject>();
            foreach (var obj in geoElem)
            {
                var solid = obj as Solid;
                if (solid == null)
                {
                    continue;
                }

                // No validity check is made on the solid, so zero-volume solids still contribute
                // whatever edges they have.
                foreach (Edge edge in solid.Edges)
                {
                    edges.Add(edge);
                }
            }
            return edges;
        }
    }
}
