// Stand-in for the native CDB FE element record of a structural area: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>One quad of an area as four positions in its node list, stored at (FeaKeys.AreaQuads, area id).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AreaQuadRecord
    {
        public int n0, n1, n2, n3;
    }
}
