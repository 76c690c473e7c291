// Stand-in for the maker's native unit format provider (elbenor::units::v1::IFormatProvider): not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

namespace elbenor.units.v1
{
    [StructLayout(LayoutKind.Sequential)]
    public struct IFormatProvider
    {
        public long _first;
    }
}
