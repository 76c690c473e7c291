// C++/CLI runtime support of the decompiled glue (Module1): written from its callers.
using System.Runtime.InteropServices;

namespace c
{
    /// <summary>A GCHandle kept as a raw 8-byte value (Module1.sm allocates it, sk sets its target, sl frees it).</summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct dk
    {
        private long _handle;
    }
}
