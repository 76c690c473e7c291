using BrareRio.Analysis.Data;

namespace BrareRio.Analysis.UI
{
    /// <summary>Maps the torsional contribution between the stored data and the placement.</summary>
    public static class TorsionalContributionExtensions
    {
        public static RebarLinePlacingSpec.TorsionalContributionType ToSpecificationType(this CrossSectionReinforcementLayout.TorsionalContributionType value)
        {
            switch (value)
            {
                case CrossSectionReinforcementLayout.TorsionalContributionType.Partially: return RebarLinePlacingSpec.TorsionalContributionType.Partially;
                case CrossSectionReinforcementLayout.TorsionalContributionType.Full: return RebarLinePlacingSpec.TorsionalContributionType.Full;
                default: return RebarLinePlacingSpec.TorsionalContributionType.None;
            }
        }

        public static CrossSectionReinforcementLayout.TorsionalContributionType ToDataType(this RebarLinePlacingSpec.TorsionalContributionType value)
        {
            switch (value)
            {
                case RebarLinePlacingSpec.TorsionalContributionType.Partially: return CrossSectionReinforcementLayout.TorsionalContributionType.Partially;
                case RebarLinePlacingSpec.TorsionalContributionType.Full: return CrossSectionReinforcementLayout.TorsionalContributionType.Full;
                default: return CrossSectionReinforcementLayout.TorsionalContributionType.None;
            }
        }
    }
}
