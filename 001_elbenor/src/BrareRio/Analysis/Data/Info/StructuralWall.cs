/*
 * A structural area that also carries its material and reinforcement material numbers.
 */
namespace BrareRio.Analysis.Data.Info
{
    public class StructuralWall : StructuralArea
    {
        public int IdMaterial;
        public int IdReinforcementMaterial;
    }
}
