/*
 * A structural line kind for columns that adds no data.
 */
namespace BrareRio.Analysis.Data.Info
{
    public class StructuralColumn : StructuralLine
    {
    }
}
