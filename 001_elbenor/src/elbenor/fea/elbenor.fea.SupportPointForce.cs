/*
 * Declares an opaque 136-byte native value type holding one private long, so managed code cannot
 * read its contents.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 136)]
    [UnsafeValueType]
    internal struct SupportPointForce
    {
        private long data;
    }
}
