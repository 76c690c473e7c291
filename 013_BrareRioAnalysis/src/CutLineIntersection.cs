/*
 * Plain data holders: an intersection keeps two node ids that default to -1 plus Xi and Eta, and
 * area info gathers intersections and Xi range pairs.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis
{
    public class CutLineIntersection
    {
        public int NodeId0 { get; set; } = -1;
        public int NodeId1 { get; set; } = -1;
        public double Xi { get; set; }
        public double Eta { get; set; }
    }
    public class CutLineAreaInfo
    {
        public List<CutLineIntersection> Intersections { get; } = new List<CutLineIntersection>();
        public List<(double, double)> XiRangeList { get; } = new List<(double, double)>();
    }
}
