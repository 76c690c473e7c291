using System;
using System.Collections.Generic;
using System.Linq;

using BrareRio.Analysis.UI;
using BrareRio.WPF.Math.Geo;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Bars laid at a spacing along a path: what line and boundary placements share.
    /// </summary>
    public abstract class RebarLinePlacingSpec : RebarPlacingSpecification
    {
        public enum TorsionalContributionType
        {
            None,
            Partially,
            Full
        }

        private double _diameter;
        private int _layerNumber;
        private double _spacing;
        private TorsionalContributionType _torsionalContribution;

        public override double Diameter
        {
            get => _diameter;
            set { if (_diameter != value) { _diameter = value; NotifyPropertyChanged(nameof(Diameter)); } }
        }

        public override int LayerNumber
        {
            get => _layerNumber;
            set { if (_layerNumber != value) { _layerNumber = value; NotifyPropertyChanged(nameof(LayerNumber)); } }
        }

        /// <summary>Distance between two bars. Unit: m.</summary>
        public double Spacing
        {
            get => _spacing;
            set { if (_spacing != value) { _spacing = value; NotifyPropertyChanged(nameof(Spacing)); } }
        }

        public TorsionalContributionType TorsionalContribution
        {
            get => _torsionalContribution;
            set { if (_torsionalContribution != value) { _torsionalContribution = value; NotifyPropertyChanged(nameof(TorsionalContribution)); } }
        }

        /// <summary>The bars need a size the policies know and a positive spacing.</summary>
        public override bool ValidateProperties(IReinforcementPolicies policies)
            => policies.GetRebarSpecification(Diameter) != null && Spacing > 0.0;

        /// <summary>Number of bars times the sectional area of one bar. Unit: cm2.</summary>
        public override double GetRebarTotalArea(IReinforcementPolicies policies)
            => CalculateRebarSpots(policies).Length * (policies.GetRebarSpecification(Diameter)?.SectionalArea ?? 0.0);

        public override List<(int layerIndex, double area)> GetRebarTotalAreaByLayer(IReinforcementPolicies policies)
            => new List<(int layerIndex, double area)> { (LayerNumber, GetRebarTotalArea(policies)) };

        protected int valueHash(IEnumerable<Point2D> points)
        {
            int h = GetType().GetHashCode();
            h = h * 31 + Math.Round(Diameter, 7).GetHashCode();
            h = h * 31 + LayerNumber;
            h = h * 31 + Math.Round(Spacing, 7).GetHashCode();
            h = h * 31 + (int)TorsionalContribution;
            foreach (Point2D p in points)
                h = (h * 31 + Math.Round(p.X, 7).GetHashCode()) * 31 + Math.Round(p.Y, 7).GetHashCode();
            return h;
        }

        protected void copyLineValues(RebarLinePlacingSpec source)
        {
            Diameter = source.Diameter;
            LayerNumber = source.LayerNumber;
            Spacing = source.Spacing;
            TorsionalContribution = source.TorsionalContribution;
        }

        /// <summary>
        /// Positions (distances from the start) of bars over a length cut into as many equal parts
        /// as whole spacings fit in it (at least one): in a full distribution the bars sit at the
        /// ends of the parts, in an even one in their middles. A stored spacing is a little
        /// shorter than the parts it was taken from, so it gives the same parts back.
        /// </summary>
        protected static List<double> distribute(double length, double spacing, bool even, bool omitStart, bool omitEnd)
        {
            var positions = new List<double>();
            if (length <= 0.0 || spacing <= 0.0)
                return positions;
            int intervals = Math.Max(1, (int)Math.Floor(length / spacing + 1e-9));
            if (even)
            {
                for (int i = 0; i < intervals; i++)
                    positions.Add((i + 0.5) * length / intervals);
                return positions;
            }
            for (int i = 0; i <= intervals; i++)
            {
                if ((i == 0 && omitStart) || (i == intervals && omitEnd))
                    continue;
                positions.Add(i * length / intervals);
            }
            return positions;
        }

        protected static Point2D moved(Point2D p, double dx, double dy) => new Point2D(p.X + dx, p.Y + dy);

        protected static Point2D rotated(Point2D p, Point2D fixpoint, Angle angle)
        {
            double x = p.X - fixpoint.X, y = p.Y - fixpoint.Y;
            return new Point2D(fixpoint.X + x * angle.Cos - y * angle.Sin, fixpoint.Y + x * angle.Sin + y * angle.Cos);
        }

        protected static Point2D mirrored(Point2D p, Line2D axis)
        {
            Vector2D u = axis.Direction.Normalized();
            double vx = p.X - axis.Start.X, vy = p.Y - axis.Start.Y;
            double along = vx * u.X + vy * u.Y;
            return new Point2D(axis.Start.X + 2.0 * along * u.X - vx, axis.Start.Y + 2.0 * along * u.Y - vy);
        }
    }
}
