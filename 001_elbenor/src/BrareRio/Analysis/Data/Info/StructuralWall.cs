namespace BrareRio.Analysis.Data.Info
{
    public class StructuralWall : StructuralArea
    {
    }
}
