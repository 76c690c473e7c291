/*
 * Declares an opaque 144-byte native value type whose memory footprint is fixed only by the
 * declared Size.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 144)]
    [UnsafeValueType]
    internal struct SupportLineForce
    {
        private long data;
    }
}
