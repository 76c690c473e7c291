/*
 * Tests the 2D geometry extensions: bounded and unbounded segment intersection, point-in-polygon
 * with an optional boundary exclusion, polyline cleanup, parallel offsets, collinearity of loose
 * segments, and point mirroring, projection and line trimming.
 */
using System.Linq;
using BrareRio.WPF.Math.Geo;
using Xunit;

namespace BrareRio.Tests.WPF
{
    public class GeoExtensionsTests
    {
        /// <summary>
        /// A 4 × 4 square wound counterclockwise from the origin.
        /// </summary>
        private static Polygon2D Square() =>
            Polygon2D.Create(new[] { new Point2D(0, 0), new Point2D(4, 0), new Point2D(4, 4), new Point2D(0, 4) });

        [Fact]
        public void BoundedIntersectionNeedsBothSegmentsWhileTheUnboundOneDoesNot()
        {
            var a = new Line2D(0, 0, 4, 0);
            var b = new Line2D(1, -1, 1, 3);
            var far = new Line2D(6, -1, 6, 3);

            var hit = a.Intersect(b);
            Assert.True(hit.Result);
            Assert.Equal(1.0, hit.IntersectionPoint.X, 9);
            Assert.Equal(1.0, hit.UA, 9);
            Assert.Equal(1.0, hit.UB, 9);

            // The line x = 6 lies past a's end at x = 4, so only the unbounded form, which extends
            // the segments, finds the crossing.
            Assert.False(a.Intersect(far).Result);
            var unbound = a.IntersectUnbound(far);
            Assert.True(unbound.Result);
            Assert.Equal(6.0, unbound.UA, 9);

            // A collinear segment that only shares the end point (4, 0) still counts as a hit at
            // that point.
            var touching = a.Intersect(new Line2D(4, 0, 8, 0));
            Assert.True(touching.Result);
            Assert.Equal(4.0, touching.IntersectionPoint.X, 9);
        }

        [Fact]
        public void PolygonEnclosesInnerPointsAndItsBoundaryUnlessExcluded()
        {
            var square = Square();

            Assert.True(square.Encloses(new Point2D(2, 2)));
            Assert.False(square.Encloses(new Point2D(5, 2)));
            Assert.False(square.Encloses(new Point2D(-1, 0)));
            // Points on an edge count as inside unless the boundary is excluded.
            Assert.True(square.Encloses(new Point2D(4, 2)));
            Assert.False(square.Encloses(new Point2D(4, 2), excludeboundary: true));
            Assert.True(square.Encloses(new Point2D(2, 0)));
            Assert.False(square.Encloses(new Point2D(2, 0), excludeboundary: true));
        }

        [Fact]
        public void ClosedPolylineDropsRepeatedPointsAndMergesCollinearEdges()
        {
            var pts = new[] { new Point2D(0, 0), new Point2D(2, 0), new Point2D(4, 0), new Point2D(4, 0), new Point2D(4, 4), new Point2D(0, 4) };

            // The repeated (4, 0) is dropped and (0,0)–(2,0)–(4,0) merges into one edge of length
            // 4, so six points give four edges, the last one closing back to (0, 0).
            var edges = pts.ToClosedPolyline();

            Assert.Equal(4, edges.Count);
            Assert.Equal(4.0, edges[0].Length, 9);
            Assert.True(edges[3].GetEndPoint(1) == new Point2D(0, 0));
        }

        [Fact]
        public void ParallelPolygonMovesEveryEdgeByItsDistanceAndJoinsTheCorners()
        {
            var segments = Square().ToSegments().ToList();
            // A distance of −1 moves each edge of this counterclockwise square outward, taking the
            // corners (0,0) and (4,4) to (−1,−1) and (5,5).
            var outer = Square().CreateParallel(-1.0);

            Assert.Equal(4, segments.Count);
            Assert.Equal(4, outer.Count);
            Assert.True(outer[0] == new Point2D(-1, -1));
            Assert.True(outer[2] == new Point2D(5, 5));
            // With no distances the polygon comes back unchanged.
            Assert.True(Square().CreateParallel(new double[0]).SequenceEqual(Square()));
        }

        [Fact]
        public void SegmentsFormOneStraightLineOnlyWithoutGaps()
        {
            var parts = new[] { new Line2D(2, 2, 3, 3), new Line2D(1, 1, 0, 0), new Line2D(1, 1, 2, 2) };

            // The order and direction of the parts do not matter, but the gap from (1,1) to (2,2)
            // or the bend at (1,1) breaks the line.
            Assert.True(parts.AreOneStraightLine());
            Assert.False(new[] { new Line2D(0, 0, 1, 1), new Line2D(2, 2, 3, 3) }.AreOneStraightLine());
            Assert.False(new[] { new Line2D(0, 0, 1, 1), new Line2D(1, 1, 2, 1) }.AreOneStraightLine());
        }

        [Fact]
        public void PointsAreMirroredAndDroppedOntoLines()
        {
            var axis = new Line2D(0, 1, 10, 1);
            var p = new Point2D(3, 4);

            // The axis is y = 1, so (3, 4) lies 3 away from it and its mirror is (3, 1 − 3) = (3,
            // −2).
            Assert.Equal(3.0, p.DropPerpendicular(axis), 9);
            var m = p.Mirrored(axis);
            Assert.Equal(3.0, m.X, 9);
            Assert.Equal(-2.0, m.Y, 9);
            // Mirror and Move change p itself, while Mirrored returns a new point.
            p.Mirror(axis);
            Assert.True(p == m);
            p.Move(new Vector2D(1, 1));
            Assert.True(p == new Point2D(4, -1));
            // The parameter is the distance from the start (0, 1), not a fraction of the length
            // 10, and a point off the line gives null.
            Assert.Equal(2.5, axis.CalculatePointParameter(new Point2D(2.5, 1)).Value, 9);
            Assert.Null(axis.CalculatePointParameter(new Point2D(2.5, 2)));
        }

        [Fact]
        public void LineValueCopiesTrimAndExtendWithoutTouchingTheOriginal()
        {
            // The direction (0, 2) only sets the heading, while the length 5 comes from the third
            // argument, so GetPoint(2) lands at (0, 2).
            var line = new Line2D(new Point2D(0, 0), new Vector2D(0, 2), 5);

            // Negative trims extend the line: 1 before the start and 2 past the end give 5 + 1 + 2
            // = 8, while line itself keeps its length of 5.
            var longer = line.TrimmedAtStart(-1).TrimmedAtEnd(-2);
            Assert.True(longer.Start == new Point2D(0, -1));
            Assert.Equal(8.0, longer.Length, 9);
            Assert.Equal(5.0, line.Length, 9);
            Assert.True(line.Reverted().GetEndPoint(1) == line.Start);
            Assert.True(line.GetPoint(2) == new Point2D(0, 2));
        }
    }
}
