// Stand-in for the maker's native structure _s__ThrowInfo of the decompiled 004 glue: not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct _s__ThrowInfo
{
    public long _first;
}
