namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// What a bar layout along a line or a loop has in common: layer, bars, spacing and how the
    /// bars are spread.
    /// </summary>
    public abstract class CrossSectionReinforcementLayout
    {
        public enum DistributionTypeEnum
        {
            Even,
            Centered,
            CenteredWithoutFirst,
            CenteredWithoutLast,
            CenteredWithoutFirstAndLast,
            Peripherical,
            Nodistance,
            Calculated,
            /// <summary>
            /// Flags above the spread kinds: which ends of the layout carry bars. They combine with
            /// a spread kind and with each other.
            /// </summary>
            ActuallyReinforcedFromStart = 0x100,
            ActuallyReinforcedToEnd = 0x200,
            ActuallyReinforcedAllPoints = ActuallyReinforcedFromStart | ActuallyReinforcedToEnd,
            TemplateReinforceAllPoints = 0x400
        }

        public enum ReinforcementMeasureType
        {
            PerMeterExternalSurface,
            CrossArea,
            SectionalArea = CrossArea,
            ReinforcementArea
        }

        public enum TorsionalContributionType
        {
            None,
            Partially,
            Full,
            TaucxSeperate,
            Considered = Full,
            NoContribution = None
        }

        public int LayerId { get; set; }

        public double BarDiameter { get; set; }

        public double BarDistance { get; set; }

        public int MaterialId { get; set; }

        public double As { get; set; }

        /// <summary>Upper limit of the bar area; zero sets none.</summary>
        public double AsMax { get; set; }

        public ReinforcementMeasureType AsIsGivenAs { get; set; }

        public DistributionTypeEnum DistributionType { get; set; }

        public TorsionalContributionType TorsionalContribution { get; set; }
    }
}
