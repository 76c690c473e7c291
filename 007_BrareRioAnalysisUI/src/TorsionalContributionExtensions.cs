using BrareRio.Analysis.Data;

namespace BrareRio.Analysis.UI
{
    /// <summary>Maps the torsional contribution between the stored data and the placement.</summary>
    public static class TorsionalContributionExtensions
    {
        public static RebarLinePlacingSpec.TorsionalContributionType ToSpecificationType(this CrossSectionReinforcementLayout.TorsionalContributionEnum value)
        {
            switch (value)
            {
                case CrossSectionReinforcementLayout.TorsionalContributionEnum.Partially: return RebarLinePlacingSpec.TorsionalContributionType.Partially;
                case CrossSectionReinforcementLayout.TorsionalContributionEnum.Full: return RebarLinePlacingSpec.TorsionalContributionType.Full;
                default: return RebarLinePlacingSpec.TorsionalContributionType.None;
            }
        }

        public static CrossSectionReinforcementLayout.TorsionalContributionEnum ToDataType(this RebarLinePlacingSpec.TorsionalContributionType value)
        {
            switch (value)
            {
                case RebarLinePlacingSpec.TorsionalContributionType.Partially: return CrossSectionReinforcementLayout.TorsionalContributionEnum.Partially;
                case RebarLinePlacingSpec.TorsionalContributionType.Full: return CrossSectionReinforcementLayout.TorsionalContributionEnum.Full;
                default: return CrossSectionReinforcementLayout.TorsionalContributionEnum.None;
            }
        }
    }
}
