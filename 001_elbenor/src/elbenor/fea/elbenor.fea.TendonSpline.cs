/*
 * Declares an opaque 80-byte native tendon spline value type with a nested 88-byte
 * definition-point type, and each of them exposes only a private long.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace elbenor.fea
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 80)]
    [UnsafeValueType]
    internal struct TendonSpline
    {
        private long data;

        /// <summary>
        /// The nested type is public but marked as not CLS-compliant.
        /// </summary>
        [CLSCompliant(false)]
        [NativeCppClass]
        [StructLayout(LayoutKind.Sequential, Size = 88)]
        [UnsafeValueType]
        public struct DefinitionPoints
        {
            private long data;
        }
    }
}
