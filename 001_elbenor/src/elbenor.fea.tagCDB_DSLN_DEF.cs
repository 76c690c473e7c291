/*
 * Declares an opaque 100-byte native value type that exposes only one private int to managed code.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 100)]
[UnsafeValueType]
internal struct tagCDB_DSLN_DEF
{
    private int data;
}
