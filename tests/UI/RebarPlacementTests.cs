using System.Linq;
using BrareRio.Analysis.UI;
using BrareRio.WPF.Math.Geo;
using Xunit;

namespace BrareRio.Tests.UI
{
    public class RebarPlacementTests
    {
        private static IReinforcementPolicies Policies => ReinforcementDefaultPolicy.Instance;

        private static CdbLineReinforcementSpec Line(CdbLineReinforcementSpec.DistributionType distribution,
            CdbLineReinforcementSpec.FullDistributionConstraints constraints = CdbLineReinforcementSpec.FullDistributionConstraints.None)
            => new CdbLineReinforcementSpec
            {
                Line = new Line2D(0, 0, 1.0, 0),
                Spacing = 0.25,
                Diameter = 0.016,
                Distribution = distribution,
                DistributionConstraints = constraints
            };

        [Fact]
        public void LineBarsSitOnTheEndsOrInEqualSharesAndOmittedEndsAreLeftOut()
        {
            // Four spacings of 0.25 m fit in 1.0 m: four parts, five bars on their ends.
            Assert.Equal(new[] { 0.0, 0.25, 0.5, 0.75, 1.0 }, Line(CdbLineReinforcementSpec.DistributionType.Full).CalculateRebarSpots(Policies).Select(s => s.x));
            Assert.Equal(new[] { 0.25, 0.5, 0.75 },
                Line(CdbLineReinforcementSpec.DistributionType.Full, CdbLineReinforcementSpec.FullDistributionConstraints.OmitStartEnd).CalculateRebarSpots(Policies).Select(s => s.x));
            // Even: one bar in the middle of each part.
            Assert.Equal(new[] { 0.125, 0.375, 0.625, 0.875 }, Line(CdbLineReinforcementSpec.DistributionType.Even).CalculateRebarSpots(Policies).Select(s => s.x));
            // A spacing not fitting a whole number of times gives fewer, wider parts: 1.0 / 0.3 -> three.
            var wide = Line(CdbLineReinforcementSpec.DistributionType.Full);
            wide.Spacing = 0.3;
            Assert.Equal(4, wide.CalculateRebarSpots(Policies).Length);
        }

        [Fact]
        public void TotalAreaCountsTheBarsOfAKnownSizeAndAnUnknownSizeIsInvalid()
        {
            var spec = Line(CdbLineReinforcementSpec.DistributionType.Full);
            // Five bars of 16 mm: 5 * 2.0106 cm2.
            Assert.Equal(5 * System.Math.PI * 0.64, spec.GetRebarTotalArea(Policies), 9);
            Assert.True(spec.ValidateProperties(Policies));
            spec.Diameter = 0.017;
            Assert.False(spec.ValidateProperties(Policies));
            Assert.Equal(0.0, spec.GetRebarTotalArea(Policies));
        }

        [Fact]
        public void TheLineEditorsBarCountFollowsADistributionSwitchAtTheSameSpacing()
        {
            // The editor sets the count, then the distribution: Full with 6 bars (five parts)
            // becomes Even with 5 bars, then Omit both with 4, all 0.2 m apart.
            var spec = Line(CdbLineReinforcementSpec.DistributionType.Full);
            spec.Count = 6;
            Assert.Equal(0.2, spec.Spacing, 9);
            Assert.Equal(6, spec.CalculateRebarSpots(Policies).Length);

            --spec.Count;
            spec.Distribution = CdbLineReinforcementSpec.DistributionType.Even;
            Assert.Equal(5, spec.Count);
            Assert.Equal(0.2, spec.Spacing, 9);

            --spec.Count;
            spec.Distribution = CdbLineReinforcementSpec.DistributionType.Full;
            spec.DistributionConstraints = CdbLineReinforcementSpec.FullDistributionConstraints.OmitStartEnd;
            Assert.Equal(4, spec.Count);
            Assert.Equal(new[] { 0.2, 0.4, 0.6, 0.8 }, spec.CalculateRebarSpots(Policies).Select(s => System.Math.Round(s.x, 9)));

            // A spacing set afterwards is kept: the count follows it.
            spec.Spacing = 0.25;
            spec.Distribution = CdbLineReinforcementSpec.DistributionType.Even;
            Assert.Equal(4, spec.Count);
            Assert.Equal(0.25, spec.Spacing, 9);

            // The offered layouts hold the current one, so the editor can show it as chosen.
            var label = Policies.GetRebarSpecification(spec.Diameter).Label;
            Assert.Contains(spec.GetLayoutProposals(Policies), p => p.Count == 4 && p.Name == label);
        }

        private static CdbBoundaryReinforcementSpec Square(bool clockwise)
        {
            var pts = new[] { new Point2D(0, 0), new Point2D(1, 0), new Point2D(1, 1), new Point2D(0, 1) };
            if (clockwise)
                pts = pts.Reverse().ToArray();
            return new CdbBoundaryReinforcementSpec
            {
                BoundaryPoints = pts.Select(p => new CdbBoundaryReinforcementSpec.BoundaryPoint { Point = p, BoundaryDistance = 0.1 }).ToArray(),
                BoundaryDistance = 0.1,
                Spacing = 0.4,
                Diameter = 0.012,
                Distribution = CdbBoundaryReinforcementSpec.DistributionType.Full
            };
        }

        [Fact]
        public void BoundaryBarsLieAtTheDistanceInsideWhateverTheLoopSense()
        {
            foreach (bool clockwise in new[] { false, true })
            {
                var spots = Square(clockwise).CalculateRebarSpots(Policies);
                // The bar path is the square 0.1..0.9; two 0.4 m parts per 0.8 m edge: corners and one bar between.
                Assert.Equal(8, spots.Length);
                Assert.All(spots, s => Assert.InRange(s.x, 0.1 - 1e-9, 0.9 + 1e-9));
                Assert.All(spots, s => Assert.InRange(s.y, 0.1 - 1e-9, 0.9 + 1e-9));
            }

            // A hole keeps its bars outside the loop.
            var hole = Square(false);
            hole.ReverseBoundary = true;
            Assert.Contains(hole.CalculateRebarSpots(Policies), s => System.Math.Abs(s.x + 0.1) < 1e-9 && System.Math.Abs(s.y + 0.1) < 1e-9);

            var corners = Square(false);
            corners.DropIntermediateRebars = true;
            Assert.Equal(4, corners.CalculateRebarSpots(Policies).Length);
            corners.DropIntermediateRebars = false;
            corners.Distribution = CdbBoundaryReinforcementSpec.DistributionType.Ins;
            Assert.Equal(4, corners.CalculateRebarSpots(Policies).Length);
        }

        [Fact]
        public void MirroredBoundaryKeepsItsBarsInsideAndEachEdgeItsDistance()
        {
            var spec = Square(false);
            // Per edge: the bottom edge (from the first point) lies 0.2 from its bars, the others 0.1.
            spec.BoundaryPoints[0].BoundaryDistance = 0.2;
            spec.IsBoundaryDistancePerEdge = true;
            spec.Mirror(new Line2D(0, 0, 0, 1));
            var spots = spec.CalculateRebarSpots(Policies);
            // 0.8 m wide, 0.7 m high: one bar between the corners of each horizontal edge only.
            Assert.Equal(6, spots.Length);
            Assert.All(spots, s => Assert.InRange(s.x, -0.9 - 1e-9, -0.1 + 1e-9));
            Assert.Equal(0.2, spots.Min(s => s.y), 9);
            Assert.Equal(0.9, spots.Max(s => s.y), 9);
        }
    }
}
