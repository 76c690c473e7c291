/*
 * Declares an opaque 72-byte native value type that, unlike the other structs here, lacks
 * UnsafeValueType.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 72)]
    internal struct SupportForces
    {
        private long data;
    }
}
