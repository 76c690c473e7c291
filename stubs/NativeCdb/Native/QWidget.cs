// Stand-in for the Qt widget (QWidget) the native glue passes as a parent: not the maker's code, an opaque shape written from its callers (passed by pointer; the first word may hold a pointer).
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct QWidget
{
    public long _first;
}
