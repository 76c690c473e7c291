// Stand-in for the native C++ std::locale used by the decompiled 004 glue: not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential)]
    public struct locale
    {
        public long _first;

        [StructLayout(LayoutKind.Sequential)]
        public struct _Locimp
        {
            public long _first;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct id
        {
            public long _first;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct facet
        {
            public long _first;
        }
    }
}
