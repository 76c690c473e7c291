namespace BrareRio.Analysis.Data
{
    /// <summary>A section given by its boundary loops.</summary>
    public class CrossSectionPolygonal : CrossSection
    {
        /// <summary>A polygon takes bars once it has a reinforcement material.</summary>
        public override bool HasReinforcementAbility => IdReinforcementMaterial > 0;
    }
}
