// Stand-in for the maker's native CDB helper object (elbenor::cdb::cs): not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

namespace elbenor.cdb
{
    [StructLayout(LayoutKind.Sequential)]
    public struct cs
    {
        public long _first;
    }
}
