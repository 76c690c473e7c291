using Autodesk.Revit.DB;

namespace BrareRio.Utils
{
    /// <summary>
    /// The unit conversion of a point called in extension form (point.pt2m()).
    /// </summary>
    public static class XYZUnitsExtensions
    {
        /// <summary>
        /// Internal feet to meters, as Units.pt2m.
        /// </summary>
        public static XYZ pt2m(this XYZ pt) => Units.pt2m(pt);
    }
}
