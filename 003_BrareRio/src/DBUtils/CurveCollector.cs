using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Collects Curve objects from a GeometryElement. It descends into GeometryInstances when this
    /// level holds no curves, or always when includeAllInstanceCurves is set.
    /// </summary>
    public class CurveCollector : GeometryObjectCollector
    {
        bool m_includeAllCurves;

        /// <summary>
        /// With includeAllInstanceCurves true, curves of nested instances are added even when loose
        /// curves were already found at the same level.
        /// </summary>
        public CurveCollector(bool includeAllInstanceCurves = false)
        {
            m_includeAllCurves = includeAllInstanceCurves;
        }

        protected override IList<GeometryObject> subCollectGeometryObjects(GeometryElement geometryElement)
        {
            // && binds tighter than ||, so the condition below is (no curves and symbol collection
            // enabled) or m_includeAllCurves. The include-all flag bypasses
            // getCollectSymbolGeometryIfStandalone.
            var curves = collectCurves(geometryElement);

            // If no Curves or Curve-Boundaries are in the geometry we need to check if the
            // GeometryElement is an instance containing non standalone Curves and Boundaries.
            // In this case we need the SymbolGeometry of the Instance, so we collect
            // those as well.
            // Otherwise there would be no Curves.
            if (curves.Count == 0 && getCollectSymbolGeometryIfStandalone() || m_includeAllCurves)
            {
                foreach (var geo in geometryElement)
                {
                    var geoInstance = geo as GeometryInstance;
                    if (geoInstance != null)
                    {
                        GeometryElement geoInstanceSymbol = null;

                        // UseInstanceGeometry takes precedence over the symbol-to-instance
                        // conversion, so with both flags set instance geometry is used.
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

                        // The recursion applies the same rules to the instance's geometry, so
                        // instances nested to any depth are reached. Their curves are appended
                        // after this level's loose curves.
                        curves.AddRange(subCollectGeometryObjects(geoInstanceSymbol));
                    }
                }
            }

            return curves;
        }

        /// <summary>
        /// Checks all GeometryObjects in geometry and adds those which can
        /// be saved as Curves.
        /// </summary>
        private List<GeometryObject> collectCurves(GeometryElement geoElem)
        {
            // Only Curve objects are kept; Solids, GeometryInstances and other objects are skipped
            // here.
            var curves = new List<GeometryObject>();
            foreach (var obj in geoElem)
            {
                var curve = obj as Curve;
                if (curve != null)
                {
                    curves.Add(curve);
                }
            }
            return curves;
        }
    }
}
