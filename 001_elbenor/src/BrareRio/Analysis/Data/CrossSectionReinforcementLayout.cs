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
            CenteredWithoutFirstAndLast
        }

        public enum ReinforcementMeasureType
        {
            PerMeterExternalSurface
        }

        public enum TorsionalContributionEnum
        {
            None,
            Partially,
            Full
        }

        public int LayerId { get; set; }

        public double BarDiameter { get; set; }

        public double BarDistance { get; set; }

        public int MaterialId { get; set; }

        public double As { get; set; }

        public ReinforcementMeasureType AsIsGivenAs { get; set; }

        public DistributionTypeEnum DistributionType { get; set; }

        public TorsionalContributionEnum TorsionalContribution { get; set; }
    }
}
