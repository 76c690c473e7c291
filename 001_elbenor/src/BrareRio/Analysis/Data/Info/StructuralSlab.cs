/*
 * A structural area kind for slabs that adds no fields.
 */
namespace BrareRio.Analysis.Data.Info
{
    public class StructuralSlab : StructuralArea
    {
    }
}
