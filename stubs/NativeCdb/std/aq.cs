// Stand-in for a native C++ standard-library object (std::aq in the decompiled 004 glue): not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential)]
    public struct aq
    {
        public long _first;
    }
}
