using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Helpers for Revit load elements: the load nature of a load or load case, the boundary loops
    /// and the normal of an area load.
    /// </summary>
    public static class LoadHelper
    {
        public static LoadNature getLoadNature(LoadCase loadCase)
        {
            if (loadCase?.Document == null)
                return null;
            return loadCase.Document.GetElement(loadCase.NatureId) as LoadNature;
        }

        public static LoadNature getLoadNature(LoadBase load)
        {
            return getLoadNature(load?.LoadCase);
        }

        /// <summary>
        /// The loops of the area load, each with its curves joined head to tail (a curve that runs
        /// against the loop is reversed), the loop of largest extent first.
        /// </summary>
        public static CurveArrArray extractAndReorderLoops(AreaLoad load)
        {
            var loops = new List<List<Curve>>();
            foreach (CurveLoop loop in load.GetLoops())
            {
                var ordered = new List<Curve>();
                foreach (Curve curve in loop)
                {
                    Curve c = curve;
                    if (ordered.Count > 0 && !ordered.Last().GetEndPoint(1).IsAlmostEqualTo(c.GetEndPoint(0))
                        && ordered.Last().GetEndPoint(1).IsAlmostEqualTo(c.GetEndPoint(1)))
                        c = c.CreateReversed();
                    ordered.Add(c);
                }
                if (ordered.Count > 0)
                    loops.Add(ordered);
            }

            var result = new CurveArrArray();
            foreach (var loop in loops.OrderByDescending(extent))
            {
                var array = new CurveArray();
                foreach (Curve c in loop)
                    array.Append(c);
                result.Append(array);
            }
            return result;
        }

        /// <summary>
        /// The unit normal of the plane of the area load's first loop, or null when the loop does
        /// not span a plane.
        /// </summary>
        public static XYZ getNormalOfAreaLoad(AreaLoad load)
        {
            var points = load.GetLoops().SelectMany(l => l).Select(c => c.GetEndPoint(0)).ToList();
            for (int i = 1; i < points.Count; i++)
                for (int j = i + 1; j < points.Count; j++)
                {
                    XYZ n = (points[i] - points[0]).CrossProduct(points[j] - points[0]);
                    if (!n.IsZeroLength())
                        return n.Normalize();
                }
            return null;
        }

        private static double extent(List<Curve> loop)
        {
            var pts = loop.Select(c => c.GetEndPoint(0)).ToList();
            double dx = pts.Max(p => p.X) - pts.Min(p => p.X);
            double dy = pts.Max(p => p.Y) - pts.Min(p => p.Y);
            double dz = pts.Max(p => p.Z) - pts.Min(p => p.Z);
            return dx * dx + dy * dy + dz * dz;
        }
    }
}
