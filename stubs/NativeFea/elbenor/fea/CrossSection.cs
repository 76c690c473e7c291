// Stand-in for the native elbenor::fea::CrossSection: not the maker's code; only its identity is kept.
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CrossSection
    {
        public int cdb_index;
        public int id;
    }
}
