// Stand-in for the native operator new of the elbenor assemblies: not the maker's code, written from the callers.
using System;
using System.Runtime.InteropServices;

namespace std
{
    public static class @new
    {
        /// <summary>Allocates a zeroed native block of the given size.</summary>
        public static unsafe void* Invoke(ulong size)
        {
            IntPtr p = Marshal.AllocHGlobal((IntPtr)(long)Math.Max(size, 1UL));
            byte* b = (byte*)p;
            for (ulong i = 0; i < size; i++) b[i] = 0;
            return (void*)p;
        }
    }
}
