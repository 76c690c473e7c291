// Stand-in for the Qt string (QString) of the native glue: not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct QString
{
    public long _first;

    [StructLayout(LayoutKind.Sequential)]
    public struct Null
    {
        public long _first;
    }
}
