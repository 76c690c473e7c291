/*
 * Design categories; Count, with value four, equals the number of categories before it.
 */
namespace BrareRio.Analysis
{
    public enum DesignCategory
    {
        Column = 0,
        Beam = 1,
        Foundation = 2,
        Slab = 3,
        Count = 4,
    }
}
