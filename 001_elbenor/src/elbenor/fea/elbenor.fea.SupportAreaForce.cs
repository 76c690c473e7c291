/*
 * Declares an opaque 160-byte native value type whose contents cannot be read from managed code.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 160)]
    [UnsafeValueType]
    internal struct SupportAreaForce
    {
        private long data;
    }
}
