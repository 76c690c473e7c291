// Stand-in for the native CDB FE node record of a structural area: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>One FE node of an area, stored in order at (FeaKeys.AreaNodes, area id).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AreaNodeRecord
    {
        public int node_id;
        public double x, y, z;
    }
}
