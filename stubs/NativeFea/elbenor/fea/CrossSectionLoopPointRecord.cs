// Stand-in for the native CDB cross section outline record: not the maker's layout, the stand-in's own.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    /// <summary>One outline point of a cross section: its loop (0 the outer boundary), whether that loop is a hole, y and z; stored in order at (FeaKeys.CrossSectionLoops, id).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CrossSectionLoopPointRecord
    {
        public int loop;
        public int hole;
        public double y, z;
    }
}
