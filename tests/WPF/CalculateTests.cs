/*
 * Checks the line intersection helper: the diagonals of the square 0..2 meet at (1, 1), while two
 * parallel horizontal lines report no hit and return the first line's start point.
 */
using BrareRio.WPF.Math.Geo;
using Xunit;

namespace BrareRio.Tests.WPF
{
    public class CalculateTests
    {
        [Fact]
        public void IntersectionPointOfTwoLinesIsFound()
        {
            Assert.True(Calculate.IntersectionPoint(0, 0, 2, 2, 0, 2, 2, 0, out double xs, out double ys));
            Assert.Equal(1.0, xs, 9);
            Assert.Equal(1.0, ys, 9);
        }

        [Fact]
        public void ParallelLinesHaveNoIntersectionAndKeepTheFirstPoint()
        {
            Assert.False(Calculate.IntersectionPoint(1, 1, 2, 1, 0, 3, 5, 3, out double xs, out double ys));
            Assert.Equal(1.0, xs);
            Assert.Equal(1.0, ys);
        }
    }
}
