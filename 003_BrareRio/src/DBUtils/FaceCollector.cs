using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.Utils;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Collects the faces of every Solid in a GeometryElement. Instances are searched only when the
    /// current level yields no faces.
    /// </summary>
    public class FaceCollector : GeometryObjectCollector
    {
        public FaceCollector()
        {

        }

        protected override IList<GeometryObject> subCollectGeometryObjects(GeometryElement geometryElement)
        {
            var faces = collectFaces(geometryElement);

            // If no Faces are in the geometry
            // we need to check if the GeometryElement is an instance containing
            // non standalone Faces.
            // In this case we need the SymbolGeometry of the Instance, so we collect
            // those as well.
            // Otherwise there would be no Faces.
            if (faces.Count == 0 && getCollectSymbolGeometryIfStandalone())
            {
                // Once any solid at this level has a face, nested instances are ignored. An
                // element mixing its own solids with instances returns only its own faces.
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
                        // after this level's faces.
                        faces.AddRange(subCollectGeometryObjects(geoInstanceSymbol));
                    }
                }
            }

            return faces;
        }

        /// <summary>
        /// Checks all GeometryObjects in geometry and adds those which can
        /// be saved as Faces.
        /// </summary>
        private List<GeometryObject> collectFaces(GeometryElement geoElem)
        {
            var faces = new List<GeometryObject>();
            foreach (var obj in geoElem)
            {
                var solid = obj as Solid;
                if (solid == null)
                {
                    continue;
                }

                // No validity check is made on the solid, so zero-volume solids still contribute
                // whatever faces they have.
                foreach (Face face in solid.Faces)
                {
                    faces.Add(face);
                }
            }
            return faces;
        }
    }
}
