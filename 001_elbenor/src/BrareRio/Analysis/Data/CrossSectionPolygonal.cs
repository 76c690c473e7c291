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

        /// <summary>Whether the section's torsional stiffness counts.</summary>
        public bool TorsionEnabled { get; set; } = true;

        /// <summary>Whether the section's shear stiffness counts.</summary>
        public bool ShearStiffnessEnabled { get; set; } = true;

        /// <summary>Takes the reinforcement away: no reinforcement material and no bars.</summary>
        public void DenyReinforcementAbility()
        {
            IdReinforcementMaterial = -1;
            SetPointReinforcements(new System.Collections.Generic.List<CrossSectionPointReinforcement>());
            SetLineReinforcements(new System.Collections.Generic.List<CrossSectionLineReinforcement>());
        }
    }
}
