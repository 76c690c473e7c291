/*
 * Six bending design types, numbered zero to five.
 */
namespace BrareRio.Analysis
{
    public enum DesignBendingType
    {
        SECT = 0,
        CFAC = 1,
        HFAC = 2,
        IFAC = 3,
        SHEA = 4,
        SUPP = 5,
    }
}
