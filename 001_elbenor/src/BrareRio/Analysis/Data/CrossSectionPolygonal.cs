namespace BrareRio.Analysis.Data
{
    /// <summary>A section given by its boundary loops.</summary>
    public class CrossSectionPolygonal : CrossSection
    {
        public enum ElementTypeEnum
        {
            beam,
            column,
            Column = column
        }

        public ElementTypeEnum ElementType { get; set; }

        /// <summary>A polygon takes bars once it has a reinforcement material.</summary>
        public override bool HasReinforcementAbility => IdReinforcementMaterial > 0;
    }
}
