// Stand-in for the maker's native assertion object (elbenor::smartassert::SmartAssert): not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

namespace elbenor.smartassert
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SmartAssert
    {
        public long _first;
    }
}
