/*
 * Declares an opaque 88-byte native value type whose single private long hides the rest of its
 * layout.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 88)]
    [UnsafeValueType]
    internal struct Results
    {
        private long data;
    }
}
