// Stand-in for the Qt byte array (QByteArray) of the native glue: not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct QByteArray
{
    public long _first;
}
