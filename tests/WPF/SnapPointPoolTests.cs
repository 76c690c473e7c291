using BrareRio.WPF.Math.Geo;
using BrareRio.WPF.Sketch;
using Xunit;

namespace BrareRio.Tests.WPF
{
    public class SnapPointPoolTests
    {
        [Fact]
        public void PointAcrossASplitLineIsFoundWithinTheComparerRadius()
        {
            // 51 points split the root (0..10) at x = 5; the target lies just right of the split
            // line, the query just left of it, 0.02 apart, well inside the 0.1 radius.
            var pool = new SnapPointPool(new BoundingBox2D(0, 0, 10, 10));
            for (int i = 0; i < 50; i++)
                pool.Add(1.0, 0.1 + 0.1 * i, "filler");
            pool.Add(5.01, 5.0, "target");

            var found = pool.GetPointObjects(new Point2D(4.99, 5.0), new Point2DComparer(0.1));

            Assert.NotNull(found);
            var hit = Assert.Single(found);
            Assert.Equal("target", hit.Object);
        }
    }
}
