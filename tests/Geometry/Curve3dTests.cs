/*
 * Checks curves in 3D by station. The Corner helper builds a two-segment poly curve that several
 * tests evaluate, frame or convert to NURBS. The file also covers NURBS interpolation through
 * points, optionally with end directions and given stations, and a curve offset in a master
 * curve's frame.
 */
using System;
using System.Linq;
using BrareRio.Geometry;
using Xunit;

namespace BrareRio.Tests.Geometry
{
    public class Curve3dTests
    {
        /// <summary>
        /// A 10 m line along x, then a 5 m line along y, with stations starting at 100, so the
        /// domain is [100, 115] and the second segment starts at 110.
        /// </summary>
        private static PolyCurve3d Corner()
        {
            var poly = PolyCurve3d.create(100.0);
            poly.push_back(Line3d.create(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
            poly.push_back(Line3d.create(new Point3d(10, 0, 0), new Point3d(10, 5, 0)));
            return poly;
        }

        [Fact]
        public void PolyCurveRunsThroughItsSegmentsByStation()
        {
            var poly = Corner();
            var p = new Point3d();
            var d = new Vector3d();

            Assert.Equal(2, poly.nCurves());
            Assert.Equal(115.0, poly.domain().end(), 12);
            Assert.Equal(110.0, poly.sParameter(1), 12);
            // Station 112 is 2 m into the second segment, at (10, 2) with tangent +y.
            Assert.True(poly.eval(112.0, p, d));
            Assert.Equal(10.0, p.x(), 12);
            Assert.Equal(2.0, p.y(), 12);
            Assert.Equal(1.0, d.y(), 12);
            // 99 lies before the starting station 100.
            Assert.False(poly.eval(99.0, p, d));

            var box = poly.extents();
            Assert.Equal(10.0, box.max().x(), 12);
            Assert.Equal(5.0, box.max().y(), 12);

            // Reversing swaps the ends, so the curve now starts at (10, 5) and ends at the origin.
            Assert.True(poly.reverse());
            Assert.Equal(5.0, poly.startPoint().y(), 12);
            Assert.Equal(0.0, poly.endPoint().x(), 12);
        }

        [Fact]
        public void LocalFrameFollowsTheTangentWithYToTheLeft()
        {
            var poly = Corner();
            var frame = Xform.identity();

            // At station 112 the frame's x axis is the tangent +y, its y axis points left along
            // −x, and z points up.
            Assert.True(poly.eval(112.0, frame));
            Assert.Equal(10.0, frame.origin().x(), 12);
            Assert.Equal(1.0, frame.x_axis().y(), 12);
            Assert.Equal(-1.0, frame.y_axis().x(), 12);
            Assert.Equal(1.0, frame.z_axis().z(), 12);
        }

        [Fact]
        public void InterpolatedNurbsPassesThroughThePointsAtTheirChordLengths()
        {
            double[] pts = { 0, 0, 0, 3, 4, 0, 6, 0, 0, 9, 4, 2 };
            var nurbs = NurbsCurve3d.createByInterpolation(0, pts, 3, 4);
            var p = new Point3d();

            // Here the knot count equals the control point count plus the degree minus one.
            Assert.Equal(nurbs.controlPointCount() + nurbs.degree() - 1, nurbs.knotCount());
            double s = 0;
            for (int i = 0; i < 4; i++)
            {
                // Stations are cumulative chord lengths: 0, 5, 10 and 10 + √29 for these four
                // points.
                if (i > 0)
                    s += Math.Sqrt(Math.Pow(pts[3 * i] - pts[3 * i - 3], 2) + Math.Pow(pts[3 * i + 1] - pts[3 * i - 2], 2) + Math.Pow(pts[3 * i + 2] - pts[3 * i - 1], 2));
                Assert.True(nurbs.eval(s, p, null));
                Assert.Equal(pts[3 * i], p.x(), 9);
                Assert.Equal(pts[3 * i + 1], p.y(), 9);
                Assert.Equal(pts[3 * i + 2], p.z(), 9);
            }
        }

        [Fact]
        public void InterpolationHonoursGivenDirectionsAndStations()
        {
            double[] pts = { 0, 0, 0, 10, 0, 0 };
            double[] dirs = { 0, 1, 0, 0, 1, 0 };
            // Both ends get direction +y and the stations 50 and 70, so the domain starts at 50
            // and the curve ends at (10, 0, 0) heading along +y.
            var nurbs = NurbsCurve3d.createByInterpolation(128, pts, 3, 2, dirs, 3, 2, new[] { 50.0, 70.0 });
            var p = new Point3d();
            var d = new Vector3d();

            Assert.Equal(50.0, nurbs.domain().start(), 12);
            Assert.True(nurbs.eval(70.0, p, d));
            Assert.Equal(10.0, p.x(), 9);
            Assert.Equal(0.0, d.x(), 9);
            Assert.True(d.y() > 0);
            // With decreasing stations the interpolation returns null.
            Assert.Null(NurbsCurve3d.createByInterpolation(128, pts, 3, 2, new[] { 70.0, 50.0 }));
        }

        [Fact]
        public void ConvertedCurveKeepsTheGeometryAndGivesControlPointsWithWeights()
        {
            var nurbs = NurbsCurve3d.convertFrom(Corner());
            var p = new Point3d();
            int stride = 0, n = 0;

            // Conversion keeps the poly curve's stations, so 107 is 7 m along the first line.
            Assert.True(nurbs.eval(107.0, p, null));
            Assert.Equal(7.0, p.x(), 6);
            Assert.Equal(0.0, p.y(), 6);
            var cps = nurbs.getControlPointsAndWeights(ref stride, ref n).ToList();
            Assert.Equal(nurbs.controlPointCount(), n);
            // Converting straight lines gives weight 1 to every control point.
            Assert.All(cps, c => Assert.Equal(1.0, c.second));

            var line = NurbsCurve3d.convertFrom(Line3d.create(new Point3d(1, 1, 1), new Point3d(4, 5, 1)));
            Assert.Equal(1, line.degree());
            double[] knots = new double[line.knotCount()];
            int nk = 0;
            line.getKnots(ref nk, knots);
            // The line from (1, 1, 1) to (4, 5, 1) is 5 long, so at degree 1 it has just the two
            // knots 0 and 5.
            Assert.Equal(new[] { 0.0, 5.0 }, knots);
        }

        [Fact]
        public void SecondaryCurveKeepsItsOffsetInTheMastersFrame()
        {
            var master = Line3d.create(new Point3d(0, 0, 0), new Point3d(0, 10, 0));
            var offset = SecondaryCurve3d.create(master, 'A', 2.0, 1.0);
            var p = new Point3d();

            Assert.True(offset.eval(4.0, p, null));
            // The point 4 along the master lies 2 to its left (−x for a line heading +y) and 1
            // above it.
            Assert.Equal(-2.0, p.x(), 12);
            Assert.Equal(4.0, p.y(), 12);
            Assert.Equal(1.0, p.z(), 12);
        }
    }
}
