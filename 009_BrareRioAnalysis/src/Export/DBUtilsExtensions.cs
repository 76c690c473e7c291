using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Geometry helpers of ElementGeometry and CurveGeometryHelper called in extension form.
    /// </summary>
    public static class DBUtilsExtensions
    {
        public static Face getElementSectionFromSolid(this FamilyInstance hElement, XYZ dir = null)
            => ElementGeometry.getElementSectionFromSolid(hElement, dir);

        public static IList<XYZ> toPolyline(this IList<Curve> curves)
            => CurveGeometryHelper.toPolyline(curves);

        /// <summary>The element the identifier names (following its link chain), if it is a T.</summary>
        public static T getElement<T>(this Document doc, ElementIdentifier id) where T : Element
            => DocumentHelper.getElement(doc, id) as T;
    }
}
