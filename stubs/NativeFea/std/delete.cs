// Stand-in for the native sized operator delete of the elbenor assemblies: not the maker's code, written from the callers.
using System;
using System.Runtime.InteropServices;

namespace std
{
    public static class delete
    {
        /// <summary>Frees a block from std.@new.Invoke; null is ignored.</summary>
        public static unsafe void Invoke(void* p, ulong size)
        {
            if (p != null) Marshal.FreeHGlobal((IntPtr)p);
        }

        public static unsafe void Invoke(void* p)
        {
            if (p != null) Marshal.FreeHGlobal((IntPtr)p);
        }
    }
}
