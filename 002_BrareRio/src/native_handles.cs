/*
 * Opaque four-byte native handle types, declared so that window, icon and instance handles can be
 * typed as pointers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
public struct HWND__
{
  private int unused;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HICON__
{
  private int unused;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HINSTANCE__
{
  private int unused;
}
