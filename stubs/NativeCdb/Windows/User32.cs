// Stand-in for the Windows window calls (user32: PostMessageW, ShowWindow, SetCursor, LoadCursorW) the 002/004 glue imports: not Windows' code. The host runs without windows: a message to no window is not posted, showing no window changes nothing.
using System;

namespace NativeCdb
{
    public static class User32
    {
        private static IntPtr s_cursor;

        /// <summary>0 (not posted): there is no window to receive the message.</summary>
        public static unsafe int PostMessageW(void* hWnd, uint msg, ulong wParam, long lParam)
        {
            return 0;
        }

        /// <summary>0: the window was not visible before (there is none).</summary>
        public static unsafe int ShowWindow(void* hWnd, int nCmdShow)
        {
            return 0;
        }

        /// <summary>Sets the current cursor and returns the previous one.</summary>
        public static unsafe void* SetCursor(void* cursor)
        {
            IntPtr previous = s_cursor;
            s_cursor = (IntPtr)cursor;
            return (void*)previous;
        }

        /// <summary>A stock cursor's handle is its resource id.</summary>
        public static unsafe void* LoadCursorW(void* instance, char* name)
        {
            return instance == null ? (void*)name : null;
        }
    }
}
