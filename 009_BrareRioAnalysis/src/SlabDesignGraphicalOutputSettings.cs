// Graphical output settings of a slab design result preset (missing from the repo): written from its
// caller SlabDesignEchoSet.
namespace BrareRio.Analysis.UI
{
    /// <summary>How the slab design draws its results: font, digits, combination and representation.</summary>
    public class SlabDesignGraphicalOutputSettings
    {
        /// <summary>The values are the codes the preset stores (GSRP).</summary>
        public enum Representations
        {
            RequiredReinforcement = 0,
            StressResultants = 1,
            Reinforcement = 2,
            FlexureReinforcement = 3,
            ShearReinforcement = 4,
        }

        public double FontSize { get; set; }
        public bool DecimalDigitsAutomatically { get; set; }
        public int DecimalDigits { get; set; }
        public bool CombineResults { get; set; }
        public Representations Representation { get; set; }
        public int CutLineResultsRepresentation { get; set; }
    }
}
