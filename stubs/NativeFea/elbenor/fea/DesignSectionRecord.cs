// Stand-in for the native CDB design section (station) record of a design element: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>A station of a design element at the relative position xi, stored in order at (FeaKeys.DesignSections, id).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DesignSectionRecord
    {
        public double xi;
        public double x, y, z;
    }
}
