using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Class that collects geometric objects from a geometry element and allows to retrieve filtered geometric objects by type.
    /// </summary>
    public abstract class GeometryObjectCollector
    {
        /// <summary>
        /// Whether geometry objects should be collected in symbol or instance coordinates.
        /// </summary>
        private bool m_convertFromSymbolToInstanceCoordinates;
        /// <summary>
        /// Implementation specific geometry object collection.
        /// </summary>
        /// <param name="geometryElement">the geometry element to retrieve geometry objects from</param>
        /// <returns>a list of geometry objects that match the filter</returns>
        protected abstract IList<GeometryObject> subCollectGeometryObjects(GeometryElement geometryElement);

        /// <summary>
        /// Whether geometry should be collected based on symbol or instance geometry element.
        /// </summary>
        public bool UseInstanceGeometry { get; set; }

        /// <summary>
        /// Stack of filters to apply to retrieved geometry objects.
        /// Only geometry objects are retained that match all filters.
        /// </summary>
        private List<IGeometryObjectFilter> m_filters = new List<IGeometryObjectFilter>();

        /// <summary>
        /// Whether geometry object should be collected from symbol geometry as well when collecting from instances. 
        /// </summary>
        private bool m_collectSymbolGeometryIfStandalone = true;

        /// <summary>
        /// Only subclasses can be constructed; they supply the actual traversal in
        /// subCollectGeometryObjects.
        /// </summary>
        protected GeometryObjectCollector()
        {
        }

        /// <summary>
        /// Add a filter to the filter stack.
        /// </summary>
        /// <param name="filter">the filter to be added</param>
        public void addFilter(IGeometryObjectFilter filter)
        {
            m_filters.Add(filter);
        }

        /// <summary>
        /// Get the first filter of a specified type.
        /// </summary>
        /// <typeparam name="T">the type of filter to be retrieved</typeparam>
        /// <returns>the first object of the desired type if any, otherwise null (default)</returns>
        public T getFilter<T>() where T : IGeometryObjectFilter
        {
            foreach (IGeometryObjectFilter filter in m_filters)
            {
                // Matches the exact runtime type only, so a filter of a subclass of T is not
                // returned; the earliest added match wins.
                if(filter.GetType() == typeof(T)) { return (T) filter; }
            }

            return default(T);
        }

        public void setConvertFromSymbolToInstanceCoordinates(bool convert)
        {
            m_convertFromSymbolToInstanceCoordinates = convert;
        }

        public bool getConvertFromSymbolToInstanceCoordinates()
        {
            return m_convertFromSymbolToInstanceCoordinates;
        }

        public void setCollectSymbolGeometryIfStandalone(bool collect)
        {
            m_collectSymbolGeometryIfStandalone = collect;
        }

        public bool getCollectSymbolGeometryIfStandalone()
        {
            return m_collectSymbolGeometryIfStandalone;
        }
        
        /// <summary>
        /// Collects geometry objects from a geometry element.
        /// </summary>
        /// <param name="geometryElement">the geometry element to use</param>
        /// <returns> a list of collected geometry objects for future use</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="geometryElement"/> is null</exception>
        public IList<GeometryObject> collectGeometryObjects(GeometryElement geometryElement)
        {
            // The null check runs before the subclass hook, so subCollectGeometryObjects never
            // receives null.
            if (geometryElement == null) { throw new ArgumentNullException(); }

            IList<GeometryObject> allGeomObjects = subCollectGeometryObjects(geometryElement);

            List<GeometryObject> filteredGeomObjects = new List<GeometryObject>();

            foreach(GeometryObject geomObject in allGeomObjects)
            {
                bool passes = true;
                // Filters run in the order they were added and are combined with AND; the first
                // rejecting filter stops the loop, so later filters never see that object. With no
                // filters every object passes.
                foreach(IGeometryObjectFilter filter in m_filters)
                {
                    try
                    {
                        if (!filter.passesFilter(geomObject)) 
                        {
                            passes = false;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // A throwing filter drops only the current object and is logged once for
                        // it; collection of the remaining objects continues.
                        Application.Instance.logError("Filtering failed.", e);
                        passes = false;
                        break;
                    }
                }
                // add geometry object if it passes all filters.
                if (passes) { filteredGeomObjects.Add(geomObject); }
            }

            // A new list in the order produced by the subclass; it is empty when nothing passes.
            return filteredGeomObjects;
        }
    }
}
