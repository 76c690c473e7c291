/*
 * Builds sets of planar lines, passes them to GraphHelper.findElementaryCycles, and checks the
 * returned cycles by count, enclosed area and closure. Each cycle is a list of curves, each paired
 * with a start and an end parameter.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Utils;
using Xunit;

namespace BrareRio.Tests.Resources
{
    /// <summary>The rule the area load division's cutting rests on: the elementary cycles of a set of planar curves.</summary>
    public class ElementaryCyclesTests
    {
        /// <summary>
        /// Builds four bound lines running from (x0, y0) around the corners, each ending where the
        /// next starts. The modulo closes the last side back to the first corner.
        /// </summary>
        private static List<Curve> Rectangle(double x0, double y0, double x1, double y1)
        {
            var p = new[] { new XYZ(x0, y0, 0), new XYZ(x1, y0, 0), new XYZ(x1, y1, 0), new XYZ(x0, y1, 0) };
            return Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(p[i], p[(i + 1) % 4])).ToList();
        }

        /// <summary>
        /// Uses the shoelace formula over the start point of each piece, so it is exact only for
        /// straight pieces. The absolute value makes the result independent of the cycle's
        /// direction.
        /// </summary>
        private static double Area(List<KeyValuePair<Curve, KeyValuePair<double, double>>> cycle)
        {
            var pts = cycle.Select(c => c.Key.Evaluate(c.Value.Key, false)).ToList();
            double a = 0;
            for (int i = 0; i < pts.Count; i++)
                a += pts[i].X * pts[(i + 1) % pts.Count].Y - pts[(i + 1) % pts.Count].X * pts[i].Y;
            return System.Math.Abs(a) / 2;
        }

        [Fact]
        public void ALoadBoundaryCutByTwoCrossingCurvesGivesFourCyclesAndDropsTheOverhangs()
        {
            List<Curve> curves = Rectangle(0, 0, 10, 4);
            curves.Add(Line.CreateBound(new XYZ(4, -2, 0), new XYZ(4, 6, 0)));   // reaches beyond the boundary
            curves.Add(Line.CreateBound(new XYZ(-1, 1, 0), new XYZ(12, 1, 0)));

            var cycles = GraphHelper.findElementaryCycles(curves);

            Assert.Equal(4, cycles.Count);
            // The 10 by 4 boundary is split at x = 4 and y = 1 into 4×1 = 4, 6×1 = 6, 4×3 = 12 and
            // 6×3 = 18. The parts of the cutting lines outside the boundary add no cycle.
            Assert.Equal(new[] { 4.0, 6.0, 12.0, 18.0 }, cycles.Select(c => System.Math.Round(Area(c), 6)).OrderBy(a => a));
            // each cycle is closed: a piece ends where the next starts
            foreach (var cycle in cycles)
                for (int i = 0; i < cycle.Count; i++)
                {
                    var a = cycle[i];
                    var b = cycle[(i + 1) % cycle.Count];
                    // Closure means the end parameter of one piece and the start parameter of the
                    // next evaluate to the same point, within 1e-6.
                    Assert.True(a.Key.Evaluate(a.Value.Value, false).IsAlmostEqualTo(b.Key.Evaluate(b.Value.Key, false), 1e-6));
                }
        }

        [Fact]
        public void CurvesThatCloseNoRegionGiveNoCycle()
        {
            var curves = new List<Curve> {
                Line.CreateBound(new XYZ(0, 0, 0), new XYZ(10, 0, 0)),
                Line.CreateBound(new XYZ(5, -1, 0), new XYZ(5, 1, 0)) };

            // Two crossing segments enclose nothing, so the result is an empty collection rather
            // than null.
            Assert.Empty(GraphHelper.findElementaryCycles(curves));
        }
    }
}
