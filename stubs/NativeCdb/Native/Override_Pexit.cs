// Stand-in for the maker's native callback holder Override_Pexit of the decompiled 004 glue: not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct Override_Pexit
{
    public long _first;
}
