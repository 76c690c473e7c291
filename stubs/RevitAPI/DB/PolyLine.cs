// Stand-in for the Revit API (Autodesk.Revit.DB.PolyLine): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A polyline through the given points, in order.</summary>
    public class PolyLine : GeometryObject
    {
        private readonly List<XYZ> m_coordinates;

        private PolyLine(IList<XYZ> coordinates) { m_coordinates = new List<XYZ>(coordinates); }

        public static PolyLine Create(IList<XYZ> coordinates) => new PolyLine(coordinates);

        public IList<XYZ> GetCoordinates() => new List<XYZ>(m_coordinates);

    }
}
