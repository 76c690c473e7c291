// Stand-in for the maker's native byte blob (elbenor::Blob): not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

namespace elbenor
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Blob
    {
        public long _first;
    }
}
