/*
 * Builds alignment curves through the chained maker and checks them by station. It covers plan
 * elements laid end to end from a start point and direction, a vertical profile rounded at its
 * grade change, and a rebuild from the curve's own records. eval fills caller-supplied point and
 * vector objects and returns whether the station was valid.
 */
using System;
using BrareRio.Geometry;
using Xunit;

namespace BrareRio.Tests.Geometry
{
    public class AlignmentTests
    {
        [Fact]
        public void PlanElementsChainFromTheOriginAndTheProfileRoundsItsCorners()
        {
            var maker = new AlignmentCurve3dMaker();
            var curve = maker.set_origin(new Point3d(0, 0, 0)).set_origin_direction(new Vector3d(1, 0, 0)).set_station(1000)
                .line(100).arc(50 * Math.PI / 2, 50)
                .add_elevation_point(1000, 10, 0).add_elevation_point(1100, 12, 2000).add_elevation_point(1200, 12, 0)
                .create();
            var p = new Point3d();
            var d = new Vector3d();

            // The quarter arc of radius 50 is 25π long, so the domain runs from 1000, over 100 of
            // line, to 1100 + 25π.
            Assert.Equal(1000 + 100 + 25 * Math.PI, curve.domain().end(), 9);
            Assert.True(curve.eval(curve.domain().end(), p, d));
            Assert.Equal(150.0, p.x(), 6);
            Assert.Equal(50.0, p.y(), 6);
            Assert.Equal(1.0, d.y(), 6);

            // grades 0.02 and 0: parabola of radius 2000 has tangents of 20 m around station 1100
            Assert.True(curve.eval(1050, p, null));
            // 1050 lies before the rounding starts at 1080, so it is still on the 0.02 grade: 10 +
            // 0.02 × 50 = 11.
            Assert.Equal(11.0, p.z(), 6);
            Assert.True(curve.eval(1100, p, null));
            // At the vertex the rounding lies 20 × 0.02 / 4 = 0.1 below the grade intersection at
            // 12.
            Assert.Equal(12.0 - 0.02 * 20 / 4, p.z(), 6);

            // the records the curve keeps rebuild it, and the profile splits into grade, rounding, grade
            var copy = AlignmentCurve3d.create(curve.getQuavotraRecords(), curve.getVtbRecords(), 1);
            Assert.True(copy.eval(1100, p, null));
            Assert.Equal(12.0 - 0.02 * 20 / 4, p.z(), 6);
            Assert.Equal(3, AlignmentCurve3d.calculateVtbSegments(curve.getVtbRecords()).Count);
        }

        [Fact]
        public void ClothoidTurnsByHalfItsLengthOverTheEndRadius()
        {
            var curve = new AlignmentCurve3dMaker().clothoid(100, 0, 200).create();
            var d = new Vector3d();

            Assert.True(curve.eval(100, null, d));
            Assert.Equal(Math.Cos(0.25), d.x(), 6);
            Assert.Equal(Math.Sin(0.25), d.y(), 6);
            // Equal start and end radii make create return null.
            Assert.Null(new AlignmentCurve3dMaker().clothoid(100, 200, 200).create());
        }
    }
}
