using System;

namespace BrareRio.Revit
{
    /// <summary>
    /// A native window handle, e.g. of the Revit main window that owns a dialog.
    /// </summary>
    public class WindowHandle
    {
        public WindowHandle(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
