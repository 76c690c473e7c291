using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.Utils;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Collects Solids, optionally rejecting empty ones, and descends into instances when this
    /// level yields none.
    /// </summary>
    public class SolidCollector : GeometryObjectCollector
    {
        /// <summary>
        /// Defaults to true. Set it to false to keep every Solid, including zero-volume ones.
        /// </summary>
        public bool ValidateSolid { get; set; } = true;

        public SolidCollector()
        {

        }

        protected override IList<GeometryObject> subCollectGeometryObjects(GeometryElement geometryElement)
        {
            // Rejected solids count as absent, so an element whose own solids are all empty still
            // descends into its instances.
            var solids = collectSolids(geometryElement);

            // If no Solids are in the geometry
            // we need to check if the GeometryElement is an instance containing
            // non standalone Solids.
            // In this case we need the SymbolGeometry of the Instance, so we collect
            // those as well.
            // Otherwise there would be no Solids.
            if (solids.Count == 0 && getCollectSymbolGeometryIfStandalone())
            {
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

                        // The recursion applies the same rules, including ValidateSolid, at every
                        // nesting depth.
                        solids.AddRange(subCollectGeometryObjects(geoInstanceSymbol));
                    }
                }
            }
            return solids;

        }

        /// <summary>
        /// Checks all GeometryObjects in geometry and adds those which can
        /// be saved as Solids.
        /// </summary>
        private List<GeometryObject> collectSolids(GeometryElement geoElem)
        {
            var solids = new List<GeometryObject>();
            foreach (var obj in geoElem)
            {
                var solid = obj as Solid;
                // Objects that are not Solids become null here and are rejected by the validity
                // check.
                if (!isValidSolid(solid))
                {
                    continue;
                }


                solids.Add(solid);
            }
            return solids;
        }

        /// <summary>
        /// Checks if solid has:
        ///         volume bigger than zero,
        ///         areaSurface bigger than zero,
        ///         at least one face or
        ///         at least one edge.
        /// </summary>
        private bool isValidSolid(Solid solid)
        {
            // Null is rejected before ValidateSolid is read, so non-solids stay out even with
            // validation off.
            if (solid == null)
            {
                return false;
            }

            if (!ValidateSolid)
            {
                return true;
            }

            // A solid with zero volume or zero surface area is rejected even if it still has
            // faces.
            if (Math.isZero(solid.Volume) || Math.isZero(solid.SurfaceArea))
            {
                return false;
            }

            // Faces and edges must both be missing to reject. One face or one edge is enough to
            // keep the solid.
            if (solid.Faces.Size <= 0 && solid.Edges.IsEmpty)
            {
                return false;
            }

            return true;
        }


    }
}
