// Members of the decompiled native glue (Module1) that its callers use and the first commit lacks: written from the callers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using boost;

internal partial class Module1
{
    /// <summary>The native library the glue's imports name: the stand-in stubs/NativeCdb.</summary>
    internal const string NativeLib = "NativeCdb";

    // Load state of the module (read by rk, sc, __scrt_is_safe_for_managed_code).
    internal static int iz;
    internal static bool iy;
    internal static bool iw;
    internal static bool je;
    internal static bool jb;
    internal static double fz;
    internal static double ga;
    internal static uint __scrt_native_dllmain_reason;
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    // Table of exit callbacks set up by _initatexit_m.
    internal static unsafe delegate*<void>* jt;
    internal static unsafe delegate*<void>* jx;
    internal static ulong ju;

    private static readonly List<IntPtr> s_exitCallbacks = new List<IntPtr>();
    private static readonly List<IntPtr> s_appExitCallbacks = new List<IntPtr>();

    /// <summary>Frees a native block given by its address (the glue's LocalFree: a block of the process heap).</summary>
    internal static unsafe void LocalFree(sbyte* p)
    {
        if (p != null)
            Marshal.FreeHGlobal((IntPtr)p);
    }

    internal static unsafe int ShowWindow(HWND__* hWnd, int nCmdShow) => NativeCdb.User32.ShowWindow(hWnd, nCmdShow);

    internal static unsafe HICON__* SetCursor(HICON__* cursor) => (HICON__*)NativeCdb.User32.SetCursor(cursor);

    internal static unsafe HICON__* LoadCursorW(HINSTANCE__* instance, char* name) => (HICON__*)NativeCdb.User32.LoadCursorW(instance, name);

    internal static unsafe ulong AddVertex(NativeVertexRecord* graph) => NativeCdb.AdjacencyGraph.AddVertex(graph);

    internal static unsafe void DestructGraph(NativeGraph* graph) => NativeCdb.AdjacencyGraph.DestructGraph(graph);

    /// <summary>The form CdbHelper.upgradeCdb calls, with the project file and parent window as addresses.</summary>
    internal static unsafe bool elbenor_test_and_upgrade_cdb(int cdb, long project, long parent) => elbenor_test_and_upgrade_cdb(cdb, (ELBENOR_H_ProjectFile*)project, (QWidget*)parent);

    /// <summary>Releases a native block (the first word of an object that owns one).</summary>
    internal static unsafe void ko(ulong block)
    {
        Marshal.FreeHGlobal((IntPtr)(long)block);
    }

    internal static unsafe void ko(std.ap* b)
    {
        oe(*(ulong*)b);
        *(ulong*)b = 0;
    }

    /// <summary>A container was asked for more elements than it can address.</summary>
    internal static void le()
    {
        throw new OutOfMemoryException("vector too long");
    }

    /// <summary>Allocates a large native block.</summary>
    internal static unsafe void* lf(ulong size)
    {
        return Marshal.AllocHGlobal((IntPtr)(long)size).ToPointer();
    }

    internal static unsafe void oe(ulong block)
    {
        if (block != 0)
            ko(block);
    }

    /// <summary>Frees the block an object holds in its first word and clears it.</summary>
    internal static unsafe void oe(std.br* b)
    {
        oe(*(ulong*)b);
        *(ulong*)b = 0;
    }

    internal static unsafe void oc(std.bq* b) => oe((std.br*)b);

    internal static unsafe void mn(std.ch* b) => oe((std.br*)b);

    internal static unsafe void mp(std.cn* b) => oe((std.br*)b);

    internal static unsafe void mj(std.bw* list, std.bx* allocator) => oe((std.br*)list);

    /// <summary>True in the process's default application domain.</summary>
    internal static bool ri()
    {
        return AppDomain.CurrentDomain.IsDefaultAppDomain();
    }

    /// <summary>True while the native part of the module has not been started by this domain.</summary>
    internal static bool rj()
    {
        return !jb;
    }

    /// <summary>Initialises the default application domain's part of the module.</summary>
    internal static void rm()
    {
        iy = true;
    }

    /// <summary>Runs the load stages: default domain, then registration for the unload events.</summary>
    internal static unsafe void sa(c.LanguageSupport* support)
    {
        rv(support);
        rz(support);
        iw = true;
    }

    /// <summary>Last unload of the module: the native exit callbacks run.</summary>
    internal static unsafe void sd()
    {
        sc(null);
    }

    /// <summary>Registers an exit callback.</summary>
    internal static unsafe int _atexit_m(delegate*<void> callback)
    {
        lock (s_exitCallbacks)
            s_exitCallbacks.Add((IntPtr)callback);
        return 0;
    }

    internal static unsafe void _exit_callback() => RunCallbacks(s_exitCallbacks);

    internal static unsafe void _app_exit_callback() => RunCallbacks(s_appExitCallbacks);

    private static unsafe void RunCallbacks(List<IntPtr> callbacks)
    {
        IntPtr[] list;
        lock (callbacks)
        {
            list = callbacks.ToArray();
            callbacks.Clear();
        }
        // Last registered first.
        for (int i = list.Length - 1; i >= 0; i--)
            ((delegate*<void>)list[i])();
    }

    /// <summary>The exit callback so() registers: drops the module's reference on the lock object.</summary>
    internal static void sp()
    {
        if (sw())
            sy();
    }

    /// <summary>The lock object stored by st, or null.</summary>
    internal static unsafe object su()
    {
        ValueType handle = sr();
        return handle == null ? null : ((GCHandle)handle).Target;
    }

    /// <summary>Stores the lock object behind a GCHandle kept in jv.</summary>
    internal static unsafe void st(object value)
    {
        if (value != null)
            jv = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    /// <summary>Frees the lock object's handle.</summary>
    internal static unsafe void sv()
    {
        if (jv != null)
        {
            GCHandle.FromIntPtr(new IntPtr(jv)).Free();
            jv = null;
        }
    }
}

/// <summary>Native start-up state of the module's C runtime.</summary>
internal enum __scrt_native_startup_state
{
    uninitialized = 0,
    initializing = 1,
    initialized = 2,
}
