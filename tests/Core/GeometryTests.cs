/*
 * Exercises the geometry helpers on small shapes whose answers can be checked by hand. It covers
 * point-in-region and centroid on an L-shaped polygon, chaining curves into a closed loop, a
 * rotated bounding box, reversing a weighted NURBS curve, and unit conversion.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Utils;
using Xunit;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Tests.Core
{
    public class GeometryTests
    {
        /// <summary>
        /// Six corners at height 2 trace a 4 x 1 bar along X joined to a 1 x 3 arm that rises from
        /// y = 1 to 4. The notch is the 3 x 3 square beyond both parts.
        /// </summary>
        private static readonly List<XYZ> LShape = new List<XYZ>
        {
            new XYZ(0, 0, 2), new XYZ(4, 0, 2), new XYZ(4, 1, 2), new XYZ(1, 1, 2), new XYZ(1, 4, 2), new XYZ(0, 4, 2)
        };

        [Fact]
        public void PointInRegionTellsTheNotchOfAnLShapeFromItsInside()
        {
            // (0.5, 3) lies in the arm. (3, 3) lies in the notch, which is inside the bounding box
            // but outside the polygon.
            Assert.True(CurveGeometryHelper.isPointInPlanarRegion(new XYZ(0.5, 3, 2), LShape));
            Assert.False(CurveGeometryHelper.isPointInPlanarRegion(new XYZ(3, 3, 2), LShape));
        }

        [Fact]
        public void CentreOfGravityOfAnLShapeIsWeightedByArea()
        {
            // Areas 4 and 3 give x = y = 9.5 / 7, about 1.357, and z keeps the polygon's height of
            // 2.
            XYZ centre = GeometryHelper.calculateCenterOfGravityOfPolygon(LShape);

            // Two rectangles: 4 x 1 centred at (2, 0.5) and 1 x 3 centred at (0.5, 2.5).
            Assert.True(centre.IsAlmostEqualTo(new XYZ((4 * 2 + 3 * 0.5) / 7, (4 * 0.5 + 3 * 2.5) / 7, 2), 1e-9));
        }

        [Fact]
        public void ReversedCurvesAreChainedIntoOneLoop()
        {
            var curves = new List<Curve>
            {
                Line.CreateBound(new XYZ(0, 0, 0), new XYZ(1, 0, 0)),
                Line.CreateBound(new XYZ(1, 1, 0), new XYZ(1, 0, 0)),
                Line.CreateBound(new XYZ(1, 1, 0), new XYZ(0, 0, 0)),
            };

            // Only the second line runs the wrong way, from (1, 1) to (1, 0). The chain needs it
            // reversed so that it starts where the first line ends.
            IList<Curve> loop = CurveGeometryHelper.makeContiguous(curves);

            Assert.Equal(3, loop.Count);
            // The modulo wraps the last curve back to the first, so the loop must also close.
            for (int i = 0; i < loop.Count; i++)
                Assert.True(loop[i].GetEndPoint(1).IsAlmostEqualTo(loop[(i + 1) % loop.Count].GetEndPoint(0)));
        }

        [Fact]
        public void ABoxTurnedAboutZKeepsItsWorldCentreAndTakesInWorldPointsAndBoxes()
        {
            var box = new BoundingBox(new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(2, 2, 2), Transform = Transform.CreateRotation(XYZ.BasisZ, System.Math.PI / 4) });
            // The local centre (1, 1, 1) turned by 45 degrees about Z.
            Assert.True(box.Center.IsAlmostEqualTo(new XYZ(0, System.Math.Sqrt(2), 1), 1e-9));
            XYZ beside = box.Center + Transform.CreateRotation(XYZ.BasisZ, System.Math.PI / 4).OfVector(new XYZ(-3, 0, 0));
            box.extendBy(beside);
            Assert.True(box.isInside(beside));

            // The turned cube reaches sqrt(2) in X at its local corner (1, -1).
            var enclosing = new BoundingBox();
            // The enclosing box starts empty, so extending it by the turned cube gives a
            // world-aligned box around all of the cube's corners.
            enclosing.extendBy(new BoundingBoxXYZ { Min = new XYZ(-1, -1, -1), Max = new XYZ(1, 1, 1), Transform = Transform.CreateRotation(XYZ.BasisZ, System.Math.PI / 4) });
            Assert.True(enclosing.isInside(new XYZ(1.4, 0, 0)));
        }

        [Fact]
        public void AReversedWeightedNurbsRunsOverTheSamePointsBackwards()
        {
            var points = new List<XYZ> { new XYZ(0, 0, 0), new XYZ(1, 2, 0), new XYZ(3, 2, 0), new XYZ(4, 0, 0) };
            // Degree 2 with four control points takes seven knots. The interior knot 0.3 and the
            // weight 3 make the parametrization uneven, so matching at 1 - t checks that both are
            // carried over.
            Curve nurbs = NurbSpline.CreateCurve(2, new List<double> { 0, 0, 0, 0.3, 1, 1, 1 }, points, new List<double> { 1, 3, 1, 1 });

            Curve reversed = CurveGeometryHelper.reverseCurve(nurbs);

            foreach (double t in new[] { 0.25, 0.5, 0.8 })
                Assert.True(reversed.Evaluate(t, true).IsAlmostEqualTo(nurbs.Evaluate(1 - t, true), 1e-9));
        }

        [Fact]
        public void UnitsConvertMetresAndDegreesToInternalUnits()
        {
            // One foot is 0.3048 m, so 3.048 m is 10 internal units.
            Assert.Equal(10.0, Units.m2ft(3.048), 9);
            Assert.Equal(3.048, Units.fromInternal(10.0, UnitTypeId.Meters), 9);
            Assert.Equal(System.Math.PI / 2, Units.deg2rad(90.0), 12);
            Assert.True(Units.pt2m(new XYZ(10, 0, -10)).IsAlmostEqualTo(new XYZ(3.048, 0, -3.048), 1e-12));
        }
    }
}
