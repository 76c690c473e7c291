/*
 * A structural member that carries only a bounding box.
 */
namespace BrareRio.Analysis.Data.Info
{
    public class StructuralPoint : StructuralMember
    {
        public BoundingBox BoundingBox;
    }
}
