using System;
using System.Collections.Generic;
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
            set { if (_distribution != value) { _distribution = value; reapplyCount(); NotifyPropertyChanged(nameof(Distribution)); } }
        }

        public FullDistributionConstraints DistributionConstraints
        {
            get => _distributionConstraints;
            set { if (_distributionConstraints != value) { _distributionConstraints = value; reapplyCount(); NotifyPropertyChanged(nameof(DistributionConstraints)); } }
        }

        private int? _count;
        private double _countSpacing;

        /// <summary>
        /// The number of bars the distribution places. Setting it sets the spacing to the length
        /// over the parts that many bars make (Full: bars - 1 plus the omitted ends; Even: bars).
        /// The editor sets the count before it switches the distribution; the count set last then
        /// holds for the new distribution too, as long as the spacing was not set in between.
        /// </summary>
        public int Count
        {
            get
            {
                if (Line.Length <= 0.0 || Spacing <= 0.0)
                    return 0;
                int parts = Math.Max(1, (int)Math.Floor(Line.Length / Spacing + 1e-9));
                return Distribution == DistributionType.Even ? parts : parts + 1 - omittedEnds();
            }
            set { _count = value; _countSpacing = 0.0; reapplyCount(); NotifyPropertyChanged(nameof(Count)); }
        }

        private int omittedEnds()
            => Distribution == DistributionType.Even ? 0
             : ((DistributionConstraints & FullDistributionConstraints.OmitStart) != 0 ? 1 : 0) + ((DistributionConstraints & FullDistributionConstraints.OmitEnd) != 0 ? 1 : 0);

        private void reapplyCount()
        {
            if (_count == null || (_countSpacing != 0.0 && Spacing != _countSpacing))
                return;
            int parts = Distribution == DistributionType.Even ? _count.Value : _count.Value - 1 + omittedEnds();
            if (parts >= 1 && Line.Length > 0.0)
                Spacing = Line.Length / parts;
            _countSpacing = Spacing;
        }

        /// <summary>
        /// The layouts offered for the line: every bar size above the minimal diameter, in every
        /// count from the fewest the distribution allows to the most whose bars stay two diameters
        /// apart (centre to centre). As is the total bar area in cm2.
        /// </summary>
        public List<RebarPlacementInfo> GetLayoutProposals(IReinforcementPolicies policies)
        {
            var proposals = new List<RebarPlacementInfo>();
            double minD = policies.MinimalBarDiameter - 1e-5;
            int fewest = Distribution == DistributionType.Even ? 1 : Math.Max(1, 2 - omittedEnds());
            foreach (var bar in policies.GetRebarSpecifications().Where(r => r.Diameter > minD))
            {
                int maxParts = bar.Diameter > 0.0 ? (int)Math.Floor(Line.Length / (2.0 * bar.Diameter) + 1e-9) : 0;
                int most = Distribution == DistributionType.Even ? maxParts : maxParts + 1 - omittedEnds();
                for (int n = fewest; n <= most; n++)
                    proposals.Add(new RebarPlacementInfo { Count = n, Name = bar.Label, As = n * bar.SectionalArea });
            }
            return proposals;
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
