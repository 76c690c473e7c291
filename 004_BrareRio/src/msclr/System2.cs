/*
 * Supplies marshaling helpers: a context that disposes every disposable object in its cleanup
 * list, a marshaler that copies a string into unmanaged UTF-16 memory and writes the pointer into
 * a caller's slot, and a holder that releases a native pointer with LocalFree. Each class follows
 * the Dispose pattern, calling Dispose(true) and then GC.SuppressFinalize, so the memory or
 * objects it owns are released when the caller disposes it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr
{
    namespace interop
    {
        internal class context_node_base
        {
            public context_node_base() {}

            /// <summary>
            /// Static, so one value is shared by every node type deriving from this base.
            /// </summary>
            public static bool _Needs_Context = true;
        }

        internal class marshal_context : IDisposable
        {
            public class ContextSentinel
            {
                public ContextSentinel()
                {
                }
            }

            /// <summary>
            /// Items that are not IDisposable may be added; cleanup skips them.
            /// </summary>
            internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

            public marshal_context()
            {
            }

            private void CleanUp()
            {
                // Disposes in insertion order, from first added to last.
                foreach (object item in _clean_up_list)
                {
                    IDisposable disposable = item as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
            }

            protected virtual void Dispose(bool disposing)
            {
                // Cleanup runs only for true, the value Dispose() passes.
                if (disposing)
                    CleanUp();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        internal unsafe class UnicodeStringMarshaler : context_node_base, IDisposable
        {
            private IntPtr _ip;

            public UnicodeStringMarshaler(char** _to_object, string _from_object)
            {
                // Allocates a null-terminated UTF-16 copy; the pointer written to *_to_object
                // stays valid only until this object frees it.
                IntPtr p = Marshal.StringToHGlobalUni(_from_object);
                _ip = p;
                *_to_object = (char*)_ip.ToPointer();
            }

            private void FreeResources()
            {
                // A zero handle, as StringToHGlobalUni returns for a null string, is not freed.
                if (_ip != IntPtr.Zero)
                    Marshal.FreeHGlobal(_ip);
            }

            [HandleProcessCorruptedStateExceptions]
            protected virtual void Dispose(bool disposing)
            {
                // Both branches free the same way, so the memory is released whether cleanup comes
                // from Dispose or finalization.
                if (disposing)
                    FreeResources();
                else
                {
                    // otherwise called during finalization
                    FreeResources();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        internal unsafe class NativePointerHolder : context_node_base, IDisposable
        {
            private sbyte* _ptr;

            private void PInvokeOnShutdown()
            {
                NativeMethods.LocalFree(_ptr);
            }

            [HandleProcessCorruptedStateExceptions]
            protected virtual void Dispose(bool disposeManagedResources)
            {
                // Both branches release _ptr with LocalFree; the finalization branch goes through
                // PInvokeOnShutdown.
                if (disposeManagedResources) //execute here if called manually by user code
                {
                    NativeMethods.LocalFree(_ptr);
                }
                else //otherwise called during finalization
                {
                    PInvokeOnShutdown();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
