// Stand-in for the maker's native load-case action record (tagCDB_LC_ACT) of the decompiled 004 glue: not the maker's code, an opaque shape written from its callers.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct tagCDB_LC_ACT
{
    public long _first;
}
