/*
 * Binds the managed side of the BrareRio module to a native library and runs the module's load and
 * unload bookkeeping. Much of the class is extern declarations or one-line forwarders into
 * NativeCdb services. A few small helpers size native buffers, gzip byte arrays, and turn native
 * error callbacks into log entries or exceptions. Load and unload share static counters and flags:
 * si raises iz before calling sa and, on failure, unwinds through sf, while se runs the same
 * unwind at most once when an unload event fires. Error text for a failed load lives in a GCHandle
 * whose value sits at the start of a LanguageSupport; sm creates it, sk rewrites it, sj reads it
 * and sl frees it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using c;

internal partial class Module1
{
    /// <summary>
    /// One-shot guard for se. Interlocked.Exchange there sets it to 1, and only the caller that saw
    /// 0 runs the unwind; ro puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int iq;

    /// <summary>
    /// rr resets this to Progress.Pre.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress it;

    /// <summary>
    /// rt resets this to Progress.Pre.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress iv;

    /// <summary>
    /// se does nothing while this is 0; rn clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int ja;

    /// <summary>
    /// rp sets this back to false.
    /// </summary>
    [FixedAddressValueType]
    internal static bool jc;

    /// <summary>
    /// rq resets this to Progress.Pre.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress jd;

    /// <summary>
    /// rs resets this to Progress.Pre.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress jf;

    /// <summary>
    /// End of the app-domain exit list. _initatexit_app_domain starts it equal to the begin
    /// pointer, so a freshly set-up list holds no entries.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value read by sr, which returns null while this is null; ss clears it before
    /// calling st.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* jv;

    /// <summary>
    /// Use count kept by sx and sy. sx restarts it at 0 when it has to create a new object through
    /// ss, and sy calls sv when it drops back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int jw;

    /// <summary>
    /// Capacity of the app-domain exit list in entries: the 256-byte block divided by eight-byte
    /// pointers gives the 32 stored by _initatexit_app_domain.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Start of the app-domain exit list. It holds the value returned by EncodePointer, so it has
    /// to pass through DecodePointer before it can be used as an address.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Windows API import that reverses EncodePointer; it takes and returns raw pointers, so no
    /// marshalling happens.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer", CharSet = CharSet.None, ExactSpelling = false, SetLastError = false, PreserveSig = true, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public unsafe static extern void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Both exit-list initialisers use this to store the address of the newly allocated block in
    /// encoded form.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer", CharSet = CharSet.None, ExactSpelling = false, SetLastError = false, PreserveSig = true, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* EncodePointer(void* _Ptr);

    /// <summary>
    /// The imports from NativeLib use cdecl with SetLastError enabled, so Marshal.GetLastWin32Error
    /// reflects the native call right after it returns; a bool return marked U1 is read from a
    /// single byte.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool th(std.ao* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ti(std.ap* p0, int p1);

    /// <summary>
    /// Standard C memmove shape: destination first, then source, then the byte count, here as a
    /// 64-bit value; overlapping ranges are allowed.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void tj(Override_Pstop* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void tl(Override_Pexit* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void tn(Override_Print* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void tq(Override_Message* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ts(Override_Protokoll* p0);

    /// <summary>
    /// Unlike the surrounding externs, this is an ordinary managed method that forwards to
    /// NativeCdb.LicenceService. Changing it to a DllImport would bypass that service.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ExecuteLicenseUpdate() => NativeCdb.LicenceService.ExecuteLicenseUpdate();

    /// <summary>
    /// The caller supplies the output buffer; the pointer is passed through unchanged, so buffer
    /// size rules are those of NativeCdb.LicenceService.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void elbenor_hl_get_expire_date(sbyte* p0) => NativeCdb.LicenceService.elbenor_hl_get_expire_date(p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void elbenor_put_cstr(int p0, sbyte* p1);

    /// <summary>
    /// This and the login, logout and update wrappers take a null-terminated byte string pointer
    /// and return NativeCdb.LicenceService's result unchanged.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int elbenor_hl_exist(sbyte* p0) => NativeCdb.LicenceService.elbenor_hl_exist(p0);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int elbenor_hl_login(sbyte* p0) => NativeCdb.LicenceService.elbenor_hl_login(p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void tu(sbyte* p0);

    /// <summary>
    /// Declared without DllImport, so it is not looked up by name in NativeLib the way the
    /// neighbouring imports are.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void tv(void* p0, ulong p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    /// <summary>
    /// Allocator used by ki, mi and mm for nonzero requests below 4096 bytes. The @ prefix lets the
    /// C# keyword serve as the method name.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(ulong p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, ulong p1);

    /// <summary>
    /// Managed forwarder into NativeCdb.ControlTable; elbenor_get_ctrl below reads through the same
    /// table.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static void elbenor_put_ctrl(int p0, int p1) => NativeCdb.ControlTable.elbenor_put_ctrl(p0, p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    /// <summary>
    /// elbenor_override_pexit calls this just before it throws.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int elbenor_hl_logout(sbyte* p0) => NativeCdb.LicenceService.elbenor_hl_logout(p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort* tw(QString* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe QString* elbenor_t_getExecutionRunString(QString* p0, QString* p1, QString* p2);

    /// <summary>
    /// The three tx overloads differ only in their second parameter: a QString.Null pointer, a byte
    /// string, or none. Passing a null literal as the second argument is ambiguous between the
    /// first two and will not compile without a cast.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe QString* tx(QString* p0, QString.Null* p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe QString* ty(QString* p0, ushort* p1, int p2);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void tz(QString* p0);

    /// <summary>
    /// Forwards to NativeCdb.User32 rather than importing the Windows function directly; the ulong
    /// and long parameters carry the 64-bit message arguments.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int PostMessageW(HWND__* p0, uint p1, ulong p2, long p3) => NativeCdb.User32.PostMessageW(p0, p1, p2, p3);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.ao* elbenor_lib_convtext(std.ao* p0, int p1, int p2, int p3);

    [SuppressUnmanagedCodeSecurity]
    internal static int elbenor_get_ctrl(int p0) => NativeCdb.ControlTable.elbenor_get_ctrl(p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe QString* tx(QString* p0, sbyte* p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe QString* tx(QString* p0);

    /// <summary>
    /// Same parameter order as the Win32 function of this name, but bound through NativeLib rather
    /// than KERNEL32.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* ua(ulong p0);

    /// <summary>
    /// tv is overloaded. This pointer-only form is the one lz calls; the other form also takes a
    /// 64-bit size.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void tv(void* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void elbenor_lib_ps2qs(uint* p0, QString* p1);

    /// <summary>
    /// Standard C signature: the character is passed as int, and a null result means it was not
    /// found.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* strchr(sbyte* p0, int p1);

    /// <summary>
    /// Managed forwarder into NativeCdb.CdbLibrary whose bool result is marshalled as one byte.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool elbenor_lc_create_default_action(int p0, int p1) => NativeCdb.CdbLibrary.elbenor_lc_create_default_action(p0, p1);

    /// <summary>
    /// The bool argument is marshalled as a single byte, matching the U1 convention used for bool
    /// returns in this class.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int elbenor_lc_get_default_action(int p0, [MarshalAs(UnmanagedType.U1)] bool p1, tagCDB_LC_ACT* p2);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int elbenor_dlib_lcact_info(int p0, tagCDB_LC_ACT* p1);

    /// <summary>
    /// Returns cd_error_t rather than int, like the lock, rewind and advance calls of the same cdb
    /// group.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern cd_error_t elbenor_cdb_use(int p0, int p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe elbenor.smartassert.SmartAssert* ub(elbenor.smartassert.SmartAssert* p0, std.ao* p1);

    /// <summary>
    /// The cdb entries that are plain methods route through NativeCdb.CdbLibrary, while those
    /// marked extern bind straight to NativeLib. Moving one between the two kinds changes which
    /// layer handles the call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static int elbenor_cdb_kexist_ex(int p0, int p1, int p2) => NativeCdb.CdbLibrary.elbenor_cdb_kexist_ex(p0, p1, p2);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int elbenor_cdb_setpos_ex(int p0, int p1, int p2, int p3, int p4);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern cd_error_t elbenor_cdb_rewind_ex(int p0, int p1, int p2);

    /// <summary>
    /// Besides its own int result, it writes two more values through the int pointers, which must
    /// point at writable storage.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int elbenor_cdb_getpos_ex(int p0, int p1, int p2, int* p3, int* p4);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool elbenor_cdb_end_of_data(int p0, int p1, int p2);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern cd_error_t elbenor_cdb_advance(int p0, int p1, int p2, int p3);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int atoi(sbyte* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void uc(sbyte* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool ud(std.bk* p0, short p1, sbyte p2);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std._Lockit* ue(std._Lockit* p0, int p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void uf(std._Lockit* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ulong ug(std.locale.id* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.locale._Locimp* uh();

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ulong ui(std.locale.facet** p0, std.locale* p1);

    /// <summary>
    /// Secure C copy taking the destination size and then the source count, both as 64-bit sizes.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int strncpy_s(sbyte* p0, ulong p1, sbyte* p2, ulong p3);

    [SuppressUnmanagedCodeSecurity]
    internal static void elbenor_cdb_free_ex(int p0, int p1, int p2) => NativeCdb.CdbLibrary.elbenor_cdb_free_ex(p0, p1, p2);

    [SuppressUnmanagedCodeSecurity]
    internal static cd_error_t elbenor_cdb_readlock_release(int p0, int p1, int p2) => NativeCdb.CdbLibrary.elbenor_cdb_readlock_release(p0, p1, p2);

    [SuppressUnmanagedCodeSecurity]
    internal static cd_error_t elbenor_cdb_lock_ex(int p0, int p1, int p2) => NativeCdb.CdbLibrary.elbenor_cdb_lock_ex(p0, p1, p2);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern cd_error_t elbenor_cdb_readlock_acquire(int p0, int p1, int p2);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe elbenor.smartassert.SmartAssert* uj(elbenor.smartassert.SmartAssert* p0, std.ao* p1, int p2);

    /// <summary>
    /// Passes its buffer pointer and int pointer unchanged to NativeCdb.CdbLibrary; elbenor_cdb_put
    /// has the same shape.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe cd_error_t elbenor_cdb_get(int p0, int p1, int p2, void* p3, int* p4, int p5) => NativeCdb.CdbLibrary.elbenor_cdb_get(p0, p1, p2, p3, p4, p5);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void uk(elbenor.smartassert.SmartAssert* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.locale._Locimp* ul([MarshalAs(UnmanagedType.U1)] bool p0);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe cd_error_t elbenor_cdb_put(int p0, int p1, int p2, void* p3, int* p4, int p5) => NativeCdb.CdbLibrary.elbenor_cdb_put(p0, p1, p2, p3, p4, p5);

    [SuppressUnmanagedCodeSecurity]
    internal static void elbenor_cdb_flush(int p0) => NativeCdb.CdbLibrary.elbenor_cdb_flush(p0);

    /// <summary>
    /// elbenor_override_pstop calls this with 0.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static void elbenor_cdb_close(int p0) => NativeCdb.CdbLibrary.elbenor_cdb_close(p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void elbenor_lib_update_0_99(int p0);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int elbenor_cdb_init_wstring(std.bl* p0, int p1) => NativeCdb.CdbLibrary.elbenor_cdb_init_wstring(p0, p1);

    [SuppressUnmanagedCodeSecurity]
    internal static int elbenor_cdb_status(int p0) => NativeCdb.CdbLibrary.elbenor_cdb_status(p0);

    [SuppressUnmanagedCodeSecurity]
    internal static cd_error_t elbenor_cdb_del(int p0, int p1, int p2) => NativeCdb.CdbLibrary.elbenor_cdb_del(p0, p1, p2);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void elbenor_cdb_kenq_ex(int p0, int* p1, int* p2, int p3) => NativeCdb.CdbLibrary.elbenor_cdb_kenq_ex(p0, p1, p2, p3);

    [SuppressUnmanagedCodeSecurity]
    internal static int elbenor_cdb_getupdate_ex(int p0, int p1, int p2) => NativeCdb.CdbLibrary.elbenor_cdb_getupdate_ex(p0, p1, p2);

    /// <summary>
    /// Forwarder returning a one-byte bool; the project file and widget pointers are passed on
    /// without checks.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool elbenor_test_and_upgrade_cdb(int p0, ELBENOR_H_ProjectFile* p1, QWidget* p2) => NativeCdb.CdbLibrary.elbenor_test_and_upgrade_cdb(p0, p1, p2);

    /// <summary>
    /// um is overloaded on its second argument: another Context pointer here, a UnitsetId value
    /// further down. The argument type picks the native entry.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe elbenor.units.v1.Context* um(elbenor.units.v1.Context* p0, elbenor.units.v1.Context* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe elbenor.units.v1.Context* aam(elbenor.units.v1.Context* p0, elbenor.units.v1.Context* p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void un(elbenor.units.v1.Context* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void uo(int p0, elbenor.units.v1.Context* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe elbenor.units.v1.Context* um(elbenor.units.v1.Context* p0, elbenor.units._bond_enumerators.UnitsetId.UnitsetId p1);

    /// <summary>
    /// up and us are managed forwarders into NativeCdb.Services, not direct imports.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static void up() => NativeCdb.Services.up();

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void uq(std.ao* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ur(std.ao* p0);

    [SuppressUnmanagedCodeSecurity]
    internal static void us() => NativeCdb.Services.us();

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ut(QByteArray* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe QByteArray* uu(QString* p0, QByteArray* p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* uv(QByteArray* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void uw(ELBENOR_T_Brarerio* p0, QString* p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ELBENOR_T_Brarerio* GetBrarerio();

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int elbenor_cdb_msglevel(int p0);

    /// <summary>
    /// elbenor_override_pstop calls this only after closing database 0.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void elbenor_lib_pexit(int p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ux(ELBENOR_RevitSystem* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe QString* uy(QString* p0, QString* p1);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void uz(ELBENOR_RevitSystem* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void** __current_exception_context();

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None, ExactSpelling = false, PreserveSig = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = false)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void** __current_exception();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_wait(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_notify();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_unlock();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_lock();

    /// <summary>
    /// Records a failed licence acquisition by sending the same message to both the login and debug
    /// logs of LicenseManagerBrareRio.Instance. Unlike elbenor_override_pexit, it neither logs out
    /// nor throws, so control returns to the caller.
    /// </summary>
    internal static void lic_override_pexit(int ErrorCode)
    {
        int num = ErrorCode;
        string text = num.ToString();
        // For example, ErrorCode -3 yields text ending in "Error Code = -3".
        string text2 = "Failed to acquire license, Error Code = " + text;
        BrareRio.Revit.LicenseManagerBrareRio.Instance.AppendLoginMessage(text2);
        BrareRio.Revit.LicenseManagerBrareRio.Instance.AppendDebugMessage(text2);
    }
    /// <summary>
    /// Reads the first eight bytes of b as a pointer-sized value and hands it to ko only when it is
    /// nonzero, so an empty slot is skipped.
    /// </summary>
    internal static unsafe void kf(std.ar* b)
    {
        ulong num = (ulong)(*(long*)b);
        if (num != 0L)
        {
            ko(num);
        }
    }

    internal static unsafe std.ao* ki(std.aq* b, ulong _Count)
    {
        if (_Count > 576460752303423487L)
        {
            le();
        }
        // Example: _Count 200 gives 6400 bytes and takes the lf branch; _Count 3 gives 96 bytes
        // and uses @new.
        ulong num = _Count * 32;
        void* result;
        if (num >= 4096)
        {
            result = lf(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            // A zero count yields a null pointer without any allocation, so callers must accept
            // null for empty requests.
            result = null;
        }
        return (std.ao*)result;
    }

    internal static unsafe void kp(std.ap* b)
    {
        ko(b);
    }

    /// <summary>
    /// Reports long.MaxValue whatever b points to.
    /// </summary>
    internal static unsafe ulong kw(std.ao* b)
    {
        return 9223372036854775807uL;
    }

    /// <summary>
    /// Empty body: calling it has no effect on b.
    /// </summary>
    internal static unsafe void lj(std.ay._Bxty* b)
    {
    }

    internal static unsafe void lk(std.az* b)
    {
    }

    /// <summary>
    /// Passes the same address to mj under two different pointer types.
    /// </summary>
    internal static unsafe void lx(std.bo* b)
    {
        mj((std.bw*)b, (std.bx*)b);
    }

    internal static void ly()
    {
        ga = -fz;
    }

    /// <summary>
    /// Reads a pointer stored in the first eight bytes of b and passes it to the single-argument tv
    /// overload.
    /// </summary>
    internal static unsafe void lz(msclr.interop.details.bs* b)
    {
        tv((void*)*(long*)b);
    }

    internal static unsafe void mb(std.bu* b)
    {
    }

    internal static unsafe void me(std.bv._Bxty* b)
    {
    }

    /// <summary>
    /// Returns long.MaxValue minus one, independent of b.
    /// </summary>
    internal static unsafe ulong mh(std.bl* b)
    {
        return 9223372036854775806uL;
    }

    /// <summary>
    /// Follows ki's pattern for two-byte char elements. Counts above long.MaxValue go to le because
    /// doubling them would overflow a ulong, and the 4096-byte and zero-count cases behave as in
    /// ki.
    /// </summary>
    internal static unsafe char* mi(std.bt* b, ulong _Count)
    {
        if (_Count > 9223372036854775807L)
        {
            le();
        }
        // Example: 2048 chars make exactly 4096 bytes, so the lf branch is taken; 2047 chars make
        // 4094 bytes and use @new.
        ulong num = _Count * 2;
        void* result;
        if (num >= 4096)
        {
            result = lf(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (char*)result;
    }

    /// <summary>
    /// Same as ki but typed as std.cd*. The 576460752303423487 bound has to change with the 32-byte
    /// element size if either one does.
    /// </summary>
    internal static unsafe std.cd* mm(std.bx* b, ulong _Count)
    {
        if (_Count > 576460752303423487L)
        {
            le();
        }
        ulong num = _Count * 32;
        void* result;
        if (num >= 4096)
        {
            result = lf(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.cd*)result;
    }

    internal static unsafe void mo(elbenor.Blob* b)
    {
        mp((std.cn*)b);
    }

    internal static unsafe void mq(std.cn* b, byte* _First, byte* _Last)
    {
    }

    /// <summary>
    /// Returns b unchanged, only retyped; no copy or offset is involved.
    /// </summary>
    internal static unsafe std.co* mr(std.cn* b)
    {
        return (std.co*)b;
    }

    internal static unsafe void ng(elbenor.cdb.cs* b)
    {
        oe((std.br*)b);
    }

    /// <summary>
    /// Same pattern as kf: the first eight bytes are passed to oe only when they are nonzero.
    /// </summary>
    internal static unsafe void no(std.cv* b)
    {
        ulong num = (ulong)(*(long*)b);
        if (num != 0L)
        {
            oe(num);
        }
    }

    internal static unsafe void oa(std.bq* b, char* _First, char* _Last)
    {
    }

    /// <summary>
    /// Like mr, this retypes the same address without changing it; oz below does the same.
    /// </summary>
    internal static unsafe std.bt* ob(std.bq* b)
    {
        return (std.bt*)b;
    }

    internal static unsafe void od(std.bq* b)
    {
        oc(b);
    }

    internal static unsafe void of(std.br* b)
    {
        oe(b);
    }

    internal static unsafe void ow(std.br* b, sbyte* _First, sbyte* _Last)
    {
    }

    internal static unsafe std.au* oz(std.br* b)
    {
        return (std.au*)b;
    }

    /// <summary>
    /// Compresses data with gzip into a new array. The GZipStream must be disposed before ToArray
    /// runs so its final block and trailer reach memoryStream, which is why ToArray comes after the
    /// inner using closes. Disposing the GZipStream also closes memoryStream, and ToArray still
    /// works on a closed MemoryStream.
    /// </summary>
    internal static byte[] pg(byte[] data)
    {
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Compress))
            {
                using (MemoryStream memoryStream2 = new MemoryStream(data))
                {
                    // Copies the whole input. A null data throws from the MemoryStream constructor
                    // before any output is written.
                    memoryStream2.CopyTo(gZipStream);
                }
            }
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Reverses pg: reads a gzip stream from data and returns all the decompressed bytes. Input
    /// that is not valid gzip makes CopyTo throw InvalidDataException.
    /// </summary>
    internal static byte[] ph(byte[] data)
    {
        using MemoryStream memoryStream = new MemoryStream(data);
        using GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
        using MemoryStream memoryStream2 = new MemoryStream();
        gZipStream.CopyTo(memoryStream2);
        // ToArray copies only the written length, not the stream's spare buffer capacity.
        return memoryStream2.ToArray();
    }

    /// <summary>
    /// Stores _Pnode in the first eight bytes of b and returns b; _Plist is accepted but not read.
    /// </summary>
    internal static unsafe std.db* pi(std.db* b, std.cd* _Pnode, std.bw* _Plist)
    {
        *(long*)b = (long)_Pnode;
        return b;
    }

    /// <summary>
    /// pk and pm both pass their address on to mn, typed as std.ch.
    /// </summary>
    internal static unsafe void pk(std.dd* b)
    {
        mn((std.ch*)b);
    }

    internal static unsafe void pm(std.de* b)
    {
        mn((std.ch*)b);
    }

    /// <summary>
    /// Copies the eight-byte value at b into p and returns p, so both end up holding the same
    /// value.
    /// </summary>
    internal static unsafe std.db* qb(std.da* b, std.db* p)
    {
        *(long*)p = *(long*)b;
        return p;
    }

    /// <summary>
    /// Empty handler: the text is ignored, and nothing is printed or logged.
    /// </summary>
    internal static unsafe void elbenor_override_print(sbyte* text)
    {
    }

    internal static unsafe void elbenor_override_message(sbyte* text)
    {
    }

    /// <summary>
    /// Prefixes the incoming text and writes it to the debug log through
    /// BrareRio.Application.Instance.
    /// </summary>
    internal static unsafe void elbenor_override_protokoll(sbyte* text)
    {
        string text2 = "Error in BrareRio dll: ";
        // new string(sbyte*) reads bytes up to the first zero byte, so text must be
        // null-terminated.
        text2 += new string(text);
        BrareRio.Application.Instance.logDebug(text2);
    }

    /// <summary>
    /// The native database is closed before the library exit routine runs, so nothing is left open
    /// when elbenor_lib_pexit is called.
    /// </summary>
    internal static void elbenor_override_pstop(int ErrorCode)
    {
        elbenor_cdb_close(0);
        elbenor_lib_pexit(ErrorCode);
    }

    /// <summary>
    /// Logs out and then throws, so it never returns to its caller normally.
    /// </summary>
    internal static unsafe void elbenor_override_pexit(int ErrorCode)
    {
        // A null argument is passed to elbenor_hl_logout, the same form used when it is declared with
        // an sbyte pointer.
        elbenor_hl_logout(null);
        int num = ErrorCode;
        string text = num.ToString();
        string message = "Unspecified error occurred in BrareRio dll runtime. Pexit ErrorCode = " + text;
        // Example: ErrorCode 5 produces a message ending in "Pexit ErrorCode = 5". The plain
        // Exception type gives catch blocks nothing more specific to filter on.
        throw new Exception(message);
    }

    internal static unsafe void qo(elbenor.units.v1.BrareRioUnitProvider* b)
    {
    }

    internal static unsafe void qp(elbenor.units.v1.IFormatProvider* b)
    {
    }

    /// <summary>
    /// Always throws, carrying both the exception that stopped the load and the one raised while
    /// undoing it. nestedException is null when the second failure was not an Exception.
    /// </summary>
    internal static void rb(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Both rc overloads only throw ModuleLoadException; si passes them the message the support
    /// handle holds at that moment.
    /// </summary>
    internal static void rc(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void rc(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds handler to ModuleUninitializer; rz uses this to hook se.
    /// </summary>
    internal static void rd(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Returns false while __scrt_native_dllmain_reason is 0 or 1, and true for 2 or more; the
    /// comparison is unsigned.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        if (__scrt_native_dllmain_reason <= 1u)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns 0 whatever cookie holds.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int rh(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when ri() holds and iy is false, or when rj() holds, je is false and the native startup
    /// state is 0. rj() is evaluated only when the left-hand side is false.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool rk()
    {
        int result;
        if ((ri() && !iy) || (rj() && !je && (int)__scrt_current_native_startup_state == 0))
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return (byte)result != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool rl()
    {
        return iw;
    }

    /// <summary>
    /// rn through rt each reset one static to its starting value: 0, false or Progress.Pre.
    /// </summary>
    internal static void rn()
    {
        ja = 0;
    }

    internal static void ro()
    {
        iq = 0;
    }

    internal static void rp()
    {
        jc = false;
    }

    internal static void rq()
    {
        jd = Progress.Pre;
    }

    internal static void rr()
    {
        it = Progress.Pre;
    }

    internal static void rs()
    {
        jf = Progress.Pre;
    }

    internal static void rt()
    {
        iv = Progress.Pre;
    }

    /// <summary>
    /// Writes the default-appdomain message into the support handle before calling rm. A
    /// ModuleLoadException built from sj afterwards therefore carries this text instead of the
    /// generic one.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static void rv(LanguageSupport* support)
    {
        sk((dk*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        rm();
    }

    /// <summary>
    /// Sets the unload-registration message first and then registers se with ModuleUninitializer,
    /// so a failure in that registration is reported with this text.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void rz(LanguageSupport* support)
    {
        sk((dk*)support, "The C++ module failed to load during registration for the unload events.\n");
        rd(se);
    }

    /// <summary>
    /// se and sf both call this before deciding whether sd runs.
    /// </summary>
    [SecurityCritical]
    internal static void sb()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callback and clears iy. Only when jb is set does it call _cexit, return the
    /// native startup state to 0 and clear jb, so repeated calls do not repeat _cexit. je is
    /// cleared in every case, and the result is always 0.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int sc(void* cookie)
    {
        _exit_callback();
        iy = false;
        if (jb)
        {
            _cexit();
            __scrt_current_native_startup_state = (__scrt_native_startup_state)0;
            jb = false;
        }
        je = false;
        return 0;
    }

    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void se(object A_0, EventArgs A_1)
    {
        // Requires ja to be nonzero and this call to be the first to swap iq from 0 to 1; later
        // events and concurrent callers fall through.
        if (ja != 0 && Interlocked.Exchange(ref iq, 1) == 0)
        {
            // The decremented value is taken before sb runs, so only the caller that brought iz to
            // 0 runs sd, after sb. For example, iz 1 becomes 0 and sd follows; iz 2 becomes 1 and
            // sd is skipped.
            bool flag = Interlocked.Decrement(ref iz) == 0;
            sb();
            if (flag)
            {
                sd();
            }
        }
    }

    /// <summary>
    /// Same unwind as se, but without the ja and iq checks; si uses it after a failed load. Any
    /// exception from the unwind is wrapped together with innerException by rb.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void sf(LanguageSupport* support, Exception innerException)
    {
        try
        {
            bool flag = Interlocked.Decrement(ref iz) == 0;
            sb();
            if (flag)
            {
                sd();
            }
        }
        catch (Exception ex)
        {
            rb(innerException, ex);
        }
        catch
        {
            rb(innerException, null);
        }
    }

    /// <summary>
    /// Creates the message handle for support through sm and returns the same pointer so it can be
    /// used inside an expression.
    /// </summary>
    [SecurityCritical]
    internal unsafe static LanguageSupport* sg(LanguageSupport* support)
    {
        sm((dk*)support);
        return support;
    }

    /// <summary>
    /// Frees that handle; support must not go to sj or sk afterwards, because its handle field is
    /// then zero.
    /// </summary>
    [SecurityCritical]
    internal unsafe static void sh(LanguageSupport* support)
    {
        sl((dk*)support);
    }

    /// <summary>
    /// Loads under a generic failure message, counting the attempt in iz before sa runs. On any
    /// failure it first undoes the count through sf, if the count was taken, and then throws
    /// ModuleLoadException with whatever message the support handle holds at that moment.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void si(LanguageSupport* support)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            sk((dk*)support, "The C++ module failed to load.\n");
            // The increment sits in the finally of an empty try inside a constrained region, so a
            // thread abort cannot land between raising iz and setting flag. sf then decrements
            // only a count that was really taken.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref iz);
                flag = true;
            }
            sa(support);
        }
        catch (Exception ex)
        {
            if (flag)
            {
                sf(support, ex);
            }
            // sj reads the current message, so text set by any sk call made during sa, such as the
            // ones in rv and rz, replaces the generic one.
            rc(sj((dk*)support), ex);
        }
        catch
        {
            if (flag)
            {
                sf(support, null);
            }
            rc(sj((dk*)support), null);
        }
    }

    /// <summary>
    /// Treats the first eight bytes of handle as a GCHandle and returns its target as a string; the
    /// cast throws InvalidCastException if the target is some other object.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static string sj(dk* handle)
    {
        IntPtr handle2 = new IntPtr(*(long*)handle);
        GCHandle gCHandle = (GCHandle)handle2;
        return (string)gCHandle.Target;
    }

    /// <summary>
    /// Replaces the target of the existing GCHandle without allocating a new one, and returns
    /// handle for chaining.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static dk* sk(dk* handle, string message)
    {
        IntPtr handle2 = new IntPtr(*(long*)handle);
        GCHandle gCHandle = (GCHandle)handle2;
        gCHandle.Target = message;
        return handle;
    }

    /// <summary>
    /// Frees the GCHandle and zeroes the stored value, so the field no longer refers to a freed
    /// handle.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void sl(dk* handle)
    {
        IntPtr handle2 = new IntPtr(*(long*)handle);
        GCHandle gCHandle = (GCHandle)handle2;
        gCHandle.Free();
        *(long*)handle = 0L;
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and writes its value into the first eight bytes;
    /// sk fills in the message later.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static dk* sm(dk* handle)
    {
        IntPtr intPtr = (nint)GCHandle.Alloc(null);
        *(long*)(nint*)handle = (long)intPtr.ToPointer();
        return handle;
    }

    /// <summary>
    /// Registers sp through _atexit_m by passing a managed function pointer.
    /// </summary>
    internal static unsafe void so()
    {
        _atexit_m(&sp);
    }

    /// <summary>
    /// Rebuilds a GCHandle from jv and returns it boxed, or returns null while jv is null. The
    /// caller gets the handle itself, not its target.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ValueType sr()
    {
        if (jv != null)
        {
            IntPtr value = new IntPtr(jv);
            return (ValueType)GCHandle.FromIntPtr(value);
        }
        return null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void ss(object value)
    {
        jv = null;
        st(value);
    }

    /// <summary>
    /// True exactly when su() returns a non-null object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool sw()
    {
        int result;
        if (su() == null)
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return (byte)result != 0;
    }

    /// <summary>
    /// Creates an object through ss, restarting jw at 0, only when sw() reports none; it then
    /// counts this use. For example, the first call creates the object and leaves jw at 1, and a
    /// second call leaves it at 2.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void sx()
    {
        if (!sw())
        {
            ss(new object());
            jw = 0;
        }
        jw++;
    }

    /// <summary>
    /// Undoes one sx call. Calls must pair with sx, since only the step from 1 to 0 triggers sv.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void sy()
    {
        jw--;
        if (jw == 0)
        {
            sv();
        }
    }

    /// <summary>
    /// sz and ta enter and exit a monitor on su(). They must be paired on the same thread, because
    /// Monitor.Exit throws SynchronizationLockException otherwise.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void sz()
    {
        Monitor.Enter(su());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ta()
    {
        Monitor.Exit(su());
    }

    /// <summary>
    /// Locks only when sw() finds an object and reports whether it did; tc mirrors this for
    /// unlocking, so both report the same condition.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool tb()
    {
        bool result = false;
        if (sw())
        {
            sz();
            result = true;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool tc()
    {
        bool result = false;
        if (sw())
        {
            ta();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Counts a use through sx and then reports whether an object now exists.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool td()
    {
        sx();
        return sw();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void te()
    {
        sy();
    }

    /// <summary>
    /// Sets up the module exit list when td() succeeds. A 256-byte block, room for 32 eight-byte
    /// entries, is allocated; its encoded address goes into jt and is copied to jx, so the list
    /// starts empty, and ju records the capacity. Returns 1 on success and 0 when td() is false.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_m()
    {
        bool flag = true;
        int result = 0;
        // td() runs for its counting side effect as well as its result, so the count rises even
        // when the comparison fails.
        if (td() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            // jt holds the encoded value, so using it as an address requires DecodePointer first.
            jt = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            jx = jt;
            ju = 32uL;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same setup for the app-domain list fields. It returns 1 whether or not td() succeeded, so
    /// callers cannot tell the two cases apart from the result.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        bool flag = true;
        if (td() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        return 1;
    }

    /// <summary>
    /// Module handle of the module that contains ThisModule; tg resolves tokens against it.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle tf()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the value of methodToken as a metadata token, not a real address: it is cut to its
    /// low 32 bits, resolved in this module, and replaced by the method's callable function
    /// pointer.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static delegate*<void*> tg(delegate*<void*> methodToken)
    {
        RuntimeMethodHandle methodHandle = tf().ResolveMethodHandle((int)(nint)methodToken);
        IntPtr functionPointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
