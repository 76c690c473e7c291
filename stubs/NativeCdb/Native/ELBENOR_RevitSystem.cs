// Stand-in for the maker's native structure ELBENOR_RevitSystem of the decompiled 004 glue: not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct ELBENOR_RevitSystem
{
    public long _first;
}
