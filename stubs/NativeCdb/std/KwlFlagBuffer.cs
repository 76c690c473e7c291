// Stand-in for the native flag buffer (std::KwlFlagBuffer) that ICdb.getKeysForKwhAndRange fills: not the maker's code, written from its callers: one byte per kwl of the range, set where a key exists.
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct KwlFlagBuffer
    {
        /// <summary>Flags for kwlFrom..kwlTo; flags[i] belongs to kwlFrom + i.</summary>
        public byte* flags;
        /// <summary>Number of bytes at flags.</summary>
        public int count;
    }
}
