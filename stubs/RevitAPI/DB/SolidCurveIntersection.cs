// Stand-in for the Revit API (Autodesk.Revit.DB.SolidCurveIntersection): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>The pieces of a curve inside (or outside) a solid.</summary>
    public class SolidCurveIntersection
    {
        private readonly List<Curve> _segments;

        internal SolidCurveIntersection(List<Curve> segments)
        {
            _segments = segments;
        }

        public int SegmentCount => _segments.Count;

        public Curve GetCurveSegment(int index) => _segments[index];
    }
}
