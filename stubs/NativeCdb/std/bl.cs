// Stand-in for the native C++ std::wstring (std::bl in the decompiled 004 glue) that carries a CDB path into elbenor_cdb_init_wstring: not the maker's code, written from its callers.
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct bl
    {
        /// <summary>Null-terminated UTF-16 text.</summary>
        public char* _Ptr;

        public override string ToString()
        {
            return _Ptr == null ? null : new string(_Ptr);
        }
    }
}
