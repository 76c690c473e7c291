/*
 * Describes one closed polygon of a cross section, either its outer boundary or a hole, together
 * with the bars laid along it. In the enum, outer and inner are aliases of Boundary and Hole. The
 * list constructor replaces a null point list with an empty one.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis.Data
{
    public class CrossSectionBoundaryLoop
    {
        public enum LoopType
        {
            Boundary,
            Hole,
            outer = Boundary,
            inner = Hole
        }

        public CrossSectionBoundaryLoop()
        {
        }

        public CrossSectionBoundaryLoop(List<CrossSectionPolygonPoint> points, LoopType type)
        {
            Points = points ?? new List<CrossSectionPolygonPoint>();
            Type = type;
        }

        public List<CrossSectionPolygonPoint> Points { get; set; } = new List<CrossSectionPolygonPoint>();

        public LoopType Type { get; set; }

        /// <summary>The bars laid along this loop.</summary>
        public List<CrossSectionPeriphericReinforcement> BoundaryReinforcement { get; set; } = new List<CrossSectionPeriphericReinforcement>();
    }
}
