// Stand-in for a native holder of the C++/CLI marshalling library (msclr::interop::details): not the maker's code, an opaque shape whose first word holds the buffer pointer.
using System.Runtime.InteropServices;

namespace msclr.interop.details
{
    [StructLayout(LayoutKind.Sequential)]
    public struct bs
    {
        public long _first;
    }
}
