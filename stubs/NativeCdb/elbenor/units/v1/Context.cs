// Stand-in for the maker's native units context (elbenor::units::v1::Context): not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

namespace elbenor.units.v1
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Context
    {
        public long _first;
    }
}
