using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Base for geometry filters: subclasses supply the test and Inverted flips its result.
    /// </summary>
    public abstract class GeometryObjectFilterBase : IGeometryObjectFilter
    {
        bool m_inverted;
        public bool Inverted
        {
            set
            {
                m_inverted = value;
            }
            get
            {
                return m_inverted;
            }
        }

        public GeometryObjectFilterBase()
        {
        }
        
        /// <summary>
        /// Filters GeometryObjects depending on the result of the sub function
        /// subPassesFilter and the m_inverted state.
        /// m_inverted == false -> Only GeometryObjets which pass subPassesFilter
        ///                        will be returned.
        /// m_inverted == true  -> Only GeometryObjets which not pass subPassesFilter
        ///                        will be returned.
        /// </summary>
        /// <param name="geo"></param>
        /// <returns></returns>
        public bool passesFilter(GeometryObject geo)
        {
            // Exceptions from subPassesFilter propagate unchanged; only a returned value is
            // inverted. Filters that catch errors and return false therefore let the object pass
            // when Inverted is true.
            bool passesFilter = subPassesFilter(geo);
            if (!m_inverted)
            {
                return passesFilter;
            }
            else
            {
                return !passesFilter;
            }
        }
        
        protected abstract bool subPassesFilter(GeometryObject geo);
    }
}
