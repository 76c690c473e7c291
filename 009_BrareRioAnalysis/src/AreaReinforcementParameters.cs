// Reinforcement parameters of one slab area for the slab design (missing from the repo): written from
// its caller SlabDesignDatWriter.UpdateCdb; SlabDesignHelper stores them in the database.
namespace BrareRio.Analysis.Data
{
    /// <summary>
    /// Boundary offsets and bar diameters [m], permissible crack widths [m] and minimum
    /// reinforcement of the four layers (upper main, upper secondary, lower secondary, lower main)
    /// of the areas the selection names.
    /// </summary>
    public class AreaReinforcementParameters
    {
        /// <summary>What IdSelection counts: the number of one structural area.</summary>
        public enum SelectionTypeEnum { Area_id }

        public SelectionTypeEnum SelectionType { get; set; }
        public int IdSelection { get; set; }

        public double BoundaryOffsetUpperMain { get; set; }
        public double BoundaryOffsetUpperSecondary { get; set; }
        public double BoundaryOffsetLowerSecondary { get; set; }
        public double BoundaryOffsetLowerMain { get; set; }

        public double BarDiameterUpperMain { get; set; }
        public double BarDiameterUpperSecondary { get; set; }
        public double BarDiameterLowerSecondary { get; set; }
        public double BarDiameterLowerMain { get; set; }

        public double CrackWidthUpperMain { get; set; }
        public double CrackWidthUpperSecondary { get; set; }
        public double CrackWidthLowerSecondary { get; set; }
        public double CrackWidthLowerMain { get; set; }

        public double MinimumReinforcementUpperMain { get; set; }
        public double MinimumReinforcementUpperSecondary { get; set; }
        public double MinimumReinforcementLowerSecondary { get; set; }
        public double MinimumReinforcementLowerMain { get; set; }
    }
}
