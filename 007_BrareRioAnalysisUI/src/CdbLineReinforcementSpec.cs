using System;
using System.Linq;

using BrareRio.WPF.Math.Geo;

namespace BrareRio.Analysis.UI
{
    /// <summary>Bars along a straight line.</summary>
    public class CdbLineReinforcementSpec : RebarLinePlacingSpec
    {
        /// <summary>Full: bars on the line ends and between them; Even: each bar centred in an equal share.</summary>
        public enum DistributionType
        {
            Full,
            Even
        }

        /// <summary>Which end bars a full distribution leaves out.</summary>
        [Flags]
        public enum FullDistributionConstraints
        {
            None = 0,
            OmitStart = 1,
            OmitEnd = 2,
            OmitStartEnd = OmitStart | OmitEnd
        }

        private Line2D _line;
        private DistributionType _distribution;
        private FullDistributionConstraints _distributionConstraints;

        public Line2D Line
        {
            get => _line;
            set { _line = value; NotifyPropertyChanged(nameof(Line)); }
        }

        public DistributionType Distribution
        {
            get => _distribution;
            set { if (_distribution != value) { _distribution = value; NotifyPropertyChanged(nameof(Distribution)); } }
        }

        public FullDistributionConstraints DistributionConstraints
        {
            get => _distributionConstraints;
            set { if (_distributionConstraints != value) { _distributionConstraints = value; NotifyPropertyChanged(nameof(DistributionConstraints)); } }
        }

        public override object Clone() => MemberwiseClone();

        public override void CopyFrom(RebarPlacingSpecification source)
        {
            if (source is CdbLineReinforcementSpec s)
            {
                copyLineValues(s);
                Line = s.Line;
                Distribution = s.Distribution;
                DistributionConstraints = s.DistributionConstraints;
            }
        }

        public override int GetValueHash()
            => (valueHash(new[] { Line.GetEndPoint(0), Line.GetEndPoint(1) }) * 31 + (int)Distribution) * 31 + (int)DistributionConstraints;

        public override bool ValidateProperties(IReinforcementPolicies policies) => base.ValidateProperties(policies) && Line.Length > 0.0;

        public override RebarSpot[] CalculateRebarSpots(IReinforcementPolicies policies)
        {
            bool omitStart = Distribution == DistributionType.Full && (DistributionConstraints & FullDistributionConstraints.OmitStart) != 0;
            bool omitEnd = Distribution == DistributionType.Full && (DistributionConstraints & FullDistributionConstraints.OmitEnd) != 0;
            return distribute(Line.Length, Spacing, Distribution == DistributionType.Even, omitStart, omitEnd)
                .Select(s => Line.GetPoint(s))
                .Select(p => new RebarSpot { x = p.X, y = p.Y, d = Diameter })
                .ToArray();
        }

        public override void Move(double dx, double dy) => Line = new Line2D(moved(Line.GetEndPoint(0), dx, dy), moved(Line.GetEndPoint(1), dx, dy));

        public override void Rotate(Point2D fixpoint, Angle angle)
            => Line = new Line2D(rotated(Line.GetEndPoint(0), fixpoint, angle), rotated(Line.GetEndPoint(1), fixpoint, angle));

        public override void Mirror(Line2D axisOfReflection)
            => Line = new Line2D(mirrored(Line.GetEndPoint(0), axisOfReflection), mirrored(Line.GetEndPoint(1), axisOfReflection));
    }
}
