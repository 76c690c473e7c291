/*
 * A structural line that also carries its length.
 */
namespace BrareRio.Analysis.Data.Info
{
    public class StructuralBeam : StructuralLine
    {
        public double Length;
    }
}
