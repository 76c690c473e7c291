// Stand-in for the Windows native exception record pair (_EXCEPTION_POINTERS) the decompiled 004 glue receives in a filter: an opaque shape written from its callers.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _EXCEPTION_POINTERS
{
    public void* ExceptionRecord;
    public void* ContextRecord;
}
