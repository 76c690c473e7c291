/*
 * Keeps geometry objects that expose a readable, non-null Reference property, which is found by
 * reflection so any geometry type can be tested.
 */
using Autodesk.Revit.DB;
using System;
using System.Reflection;

namespace BrareRio.DBUtils
{
    public class ValidReferenceFilter : GeometryObjectFilterBase
    {
        public ValidReferenceFilter()
        {
        }
        
        protected override bool subPassesFilter(GeometryObject geo)
        {
            try
            {
                // A null argument makes this call throw; the catch below then reports and logs it,
                // and the object fails.
                Type t = geo.GetType();
                PropertyInfo referenceProp = t.GetProperty("Reference");

                if (referenceProp != null && referenceProp.CanRead && referenceProp.GetValue(geo, null) != null)
                {
                    // Reference isn't null -> is a GeometryObject containing a valid Reference
                    return true;
                }
                else
                {
                    // Reference is null -> GeometryObject is loose geometry
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a throwing property getter, is treated as having no
                // reference.
                Debug.rvt_assert(false);
                Application.Instance.logError("ValidReferenceFilter failed.", e);
                return false;
            }
        }
    }
}
