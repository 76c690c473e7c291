/*
 * Checks lines and arcs in 2D. Both are evaluated by arc length from their start, or by a 0–1
 * fraction in Normalized mode. Arcs are built either from a start direction with a signed angle or
 * from a centre and two points. Curves are changed in place by Xform transforms and their
 * inverses, and arcs are approximated by polylines within a tolerance. eval answers false for a
 * parameter outside the domain, while bad constructor arguments throw.
 */
using System;
using BrareRio.Geometry;
using Xunit;

namespace BrareRio.Tests.Geometry
{
    public class Curve2dTests
    {
        [Fact]
        public void LineIsEvaluatedByArcLengthAndRefusesParametersOutsideItsDomain()
        {
            var line = Line2d.create(new Point2d(0, 0), new Point2d(3, 4));
            var p = new Point2d();
            var d = new Vector2d();

            Assert.Equal(5.0, line.length(), 12);
            // Halfway along its 5 units the 3-4-5 line is at (1.5, 2), and its unit tangent is
            // (0.6, 0.8).
            Assert.True(line.eval(2.5, p, d));
            Assert.Equal(1.5, p.x(), 12);
            Assert.Equal(2.0, p.y(), 12);
            Assert.Equal(0.6, d.x(), 12);
            Assert.True(line.eval(0.5, p, d, Curve2d.EvaluationMode.Normalized));
            Assert.Equal(2.0, p.y(), 12);
            // 5.5 is past the end of the domain [0, 5].
            Assert.False(line.eval(5.5, p, d));
        }

        [Fact]
        public void ArcFromStartDirectionRadiusAndAngleTurnsLeftForAPositiveAngle()
        {
            var arc = Arc2d.create(new Point2d(1, 0), new Vector2d(0, 1), 1.0, Math.PI / 2);

            Assert.Equal(Math.PI / 2, arc.length(), 12);
            Assert.Equal(0.0, arc.center().x(), 12);
            Assert.Equal(0.0, arc.start_angle(), 12);
            Assert.Equal(Math.PI / 2, arc.end_angle(), 12);
            var end = arc.endPoint();
            Assert.Equal(0.0, end.x(), 12);
            Assert.Equal(1.0, end.y(), 12);
            Assert.Equal(-1.0, arc.directionAtEnd().x(), 12);

            // A negative angle puts the centre on the right of the start direction, at (2, 0), so
            // the arc ends at (2, 1).
            var right = Arc2d.create(new Point2d(1, 0), new Vector2d(0, 1), 1.0, -Math.PI / 2);
            Assert.Equal(2.0, right.center().x(), 12);
            Assert.Equal(2.0, right.endPoint().x(), 12);
            Assert.Equal(1.0, right.endPoint().y(), 12);
        }

        [Fact]
        public void ArcByCentreRunsCounterclockwiseFromStartToEnd()
        {
            var arc = Arc2d.create(new Point2d(0, 0), new Point2d(0, 2), new Point2d(2, 0));

            Assert.Equal(2.0, arc.radius(), 12);
            // Counterclockwise from the top (90°) round to the right (360°) is three quarters of a
            // turn: 3π/2 × 2 = 3π.
            Assert.Equal(3 * Math.PI, arc.length(), 12);
            var mid = new Point2d();
            Assert.True(arc.eval(0.5, mid, null, Curve2d.EvaluationMode.Normalized));
            // Halfway is 135° past the start, at 225°, where radius 2 gives (−√2, −√2).
            Assert.Equal(-Math.Sqrt(2), mid.x(), 9);
            Assert.Equal(-Math.Sqrt(2), mid.y(), 9);
        }

        [Fact]
        public void TransformsMoveAndMirrorCurvesAndTheInverseTakesThemBack()
        {
            var arc = Arc2d.create(new Point2d(1, 0), new Vector2d(0, 1), 1.0, Math.PI / 2);
            var t = Xform.identity().rotate(Math.PI / 2, new Point2d(0, 0)).translate(10, 0);

            arc.transform(t);
            // A quarter turn about the origin takes the start (1, 0) to (0, 1) and the end (0, 1)
            // to (−1, 0); the shift of 10 in x then gives (10, 1) and (9, 0).
            Assert.Equal(10.0, arc.startPoint().x(), 12);
            Assert.Equal(1.0, arc.startPoint().y(), 12);
            Assert.Equal(9.0, arc.endPoint().x(), 12);

            arc.transform(t.inverse());
            Assert.Equal(1.0, arc.startPoint().x(), 12);
            Assert.Equal(1.0, arc.endPoint().y(), 12);

            // Mirroring in the x axis flips the end from (0, 1) to (0, −1) and leaves the length
            // unchanged.
            arc.transform(Xform.scaling(new Vector2d(1, -1)));
            Assert.Equal(-1.0, arc.endPoint().y(), 12);
            Assert.Equal(Math.PI / 2, arc.length(), 12);
        }

        [Fact]
        public void PolygonOfAnArcStaysWithinTheToleranceAndCanBeLimitedToARange()
        {
            var arc = Arc2d.create(new Point2d(0, 0), new Point2d(10, 0), new Point2d(-10, 0));
            var pts = new Point2d_Vector();

            Assert.True(arc.getPolygonalApproximation(pts, 0.01));
            Assert.True(pts.Count > 10);
            for (int i = 1; i < pts.Count; i++)
            {
                double mx = (pts[i - 1].x() + pts[i].x()) / 2, my = (pts[i - 1].y() + pts[i].y()) / 2;
                // Each chord midpoint lies inside the circle of radius 10, and its distance from
                // the arc must stay within the tolerance.
                Assert.True(10 - Math.Sqrt(mx * mx + my * my) <= 0.01);
            }

            Assert.True(arc.getPolygonalApproximation(pts, new Interval(0, arc.length() / 2), 0.01));
            Assert.Equal(0.0, pts[pts.Count - 1].x(), 9);
            Assert.Equal(10.0, pts[pts.Count - 1].y(), 9);
            // The half circle is only 10π long, so the range 100 to 200 lies wholly outside it and
            // the call yields false.
            Assert.False(arc.getPolygonalApproximation(pts, new Interval(100, 200), 0.01));
        }

        [Fact]
        public void BadInputSurfacesAsAnExceptionAndSingularTransformsDoNotInvert()
        {
            Assert.Throws<ArgumentException>(() => new Arc2d(new Point2d(0, 0), new Point2d(10, 0), 1.0));
            // A zero z scale is singular, so invert reports failure.
            Assert.False(Xform.scaling(new Vector3d(1, 1, 0)).invert());
            Assert.True(Xform.translation(1, 2, 3).translate(-1, -2, -3).isIdentity());
        }
    }
}
