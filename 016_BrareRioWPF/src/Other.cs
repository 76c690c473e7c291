using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace BrareRio.WPF
{
    // ----- ↓↓↓ ------ ↓↓↓↓ ------ ↓↓↓↓↓↓ --- ↓↓↓↓↓ Threading ↓↓↓↓↓↓↓↓↓↓↓↓ --- ↓↓↓↓↓ ------ ↓↓↓↓↓↓ --- ↓↓↓↓↓ ------ ↓↓↓↓ ------ ↓↓↓ ------ ↓↓↓
    public static class Threading
    {
        /// <summary>
        /// This holds whatever context a caller stores and is not captured here. It stays null
        /// until it is set.
        /// </summary>
        static System.Threading.SynchronizationContext _currentSynchronizationContext;
        public static System.Threading.SynchronizationContext CurrentSynchronizationContext { get => _currentSynchronizationContext; set => _currentSynchronizationContext = value; }
    }
    // ----- ↑↑↑ ------ ↑↑↑↑ ------ ↑↑↑↑↑↑ --- ↑↑↑↑↑ Threading ↑↑↑↑↑↑↑↑↑↑↑↑ --- ↑↑↑↑↑ ------ ↑↑↑↑↑↑ --- ↑↑↑↑↑ ------ ↑↑↑↑ ------ ↑↑↑ ------ ↑↑↑

    // ----- ↓↓↓ ------ ↓↓↓↓ ------ ↓↓↓↓↓↓ --- ↓↓↓↓↓ ResolutionAdapterHelper ↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓ --- ↓↓↓↓↓↓ --- ↓↓↓↓↓↓ ------ ↓↓↓↓ ------ ↓↓↓ ------ ↓↓↓
    public static class ResolutionAdapterHelper
    {

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDc);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hDc, int nIndex);

        /// <summary>
        /// gets a dashed Pen array so that the dashes look the same vertically and horizontally<br></br>
        /// the numbers represent an <i>on</i> and <i>off</i>-Area
        /// </summary>
        public static DoubleCollection DottedStrokeDashArray
        {
            get
            {
                // Each read builds a new collection, so callers may change the result without
                // affecting other callers.
                var dashedPen = new DoubleCollection(2);
                double dpix = ResolutionAdapter.Instance.DpiX;
                // Below 130 dpi fixed on/off lengths are used instead of the DPI formula.
                if (dpix < 100)
                {
                    dashedPen.Add(1.3); dashedPen.Add(1.3);
                }
                else if (dpix < 130)
                {
                    dashedPen.Add(1); dashedPen.Add(1);
                }
                else
                {
                    // Above 130 dpi the dash length shrinks with DPI, so dashes keep roughly the
                    // same physical size. Example: at 192 dpi each entry is 124.8 / 192 = 0.65.
                    // The on-length uses DpiX and the off-length uses DpiY.
                    dashedPen.Add(96 * 1.25 * 1.04 / dpix); dashedPen.Add(96 * 1.25 * 1.04 / ResolutionAdapter.Instance.DpiY);
                }
                return dashedPen;
            }
        }

        /// <inheritdoc cref="XamlLength.ConvertMMtoX(double)"/>
        public static (double xMMtoX, double yMMtoY) ConvertMMtoPix(double xMM, double yMM)
        {
            IntPtr hDC = IntPtr.Zero;
            try
            {
                hDC = ResolutionAdapterHelper.GetDC(IntPtr.Zero);
                if (hDC != IntPtr.Zero)
                {
                    double HorizontalWidth = ResolutionAdapterHelper.GetDeviceCaps(hDC, (int)MainWindow.DeviceCap.HORZSIZE);
                    double VerticalWidth = ResolutionAdapterHelper.GetDeviceCaps(hDC, (int)MainWindow.DeviceCap.VERTSIZE);
                    double horizontalSize = ResolutionAdapterHelper.GetDeviceCaps(hDC, (int)MainWindow.DeviceCap.HORZRES);
                    double VerticalSize = ResolutionAdapterHelper.GetDeviceCaps(hDC, (int)MainWindow.DeviceCap.VERTRES);
                    double HorizontalDPI = ResolutionAdapterHelper.GetDeviceCaps(hDC, (int)MainWindow.DeviceCap.LOGPIXELSX);
                    double vertical_dpi = ResolutionAdapterHelper.GetDeviceCaps(hDC, (int)MainWindow.DeviceCap.LOGPIXELSY);
                    // This is an informational log sent through the error channel on every call.
                    // It is skipped when no ErrorReportService is set.
                    PublicResources.Instance.ErrorReportService?.Invoke(
                        string.Format("No Error, just Info: Primary Screen\n" +
                        "  physical [mm] : {0:F1}x{1:F1}\n" +
                        "  pixel : {2:F0}x{3:F0}\n" +
                        "  dpi  = {4:F1}x{5:F1}",
                        HorizontalWidth, VerticalWidth, horizontalSize, VerticalSize, HorizontalDPI, vertical_dpi));
                    // Physical pixels per millimetre times 96/DPI gives WPF device-independent
                    // units per millimetre. Example: 1920 px over 344 mm at 144 dpi gives 5.58 *
                    // 0.667, about 3.72 units per mm. If HORZSIZE reports 0 the result is
                    // infinite, and nothing here catches that.
                    var xscalefac = (horizontalSize / HorizontalWidth) * (96 / HorizontalDPI);
                    var yscalefac = (VerticalSize / VerticalWidth) * (96 / vertical_dpi);
                    return (xMM * xscalefac, yMM * yscalefac);
                }
                else
                {
                    // This fixed factor is used only when no screen device context could be
                    // obtained, so the result ignores the real monitor size.
                    double inchMillimeters = 3.7795275590551185d;
                    return (xMM * inchMillimeters, yMM * inchMillimeters);
                }
            }
            catch (Exception ex)
            {
                var errstring = string.Format("Exception: {0}\nSource: {1}\nTrace: {2}", ex.Message, ex.Source, ex.StackTrace);
                PublicResources.Instance.ErrorReportService?.Invoke(errstring);
                // On any exception the error is reported and (0, 0) is returned, so callers must
                // accept a zero size.
                return (0d, 0d);
            }
            finally
            {
                // The screen DC from GetDC(IntPtr.Zero) must be released with the same null window
                // handle. The finally block does this on every path, including the early returns.
                if (hDC != IntPtr.Zero)
                    ResolutionAdapterHelper.ReleaseDC(IntPtr.Zero, hDC);
            }
        }

        public static double GetSmartSize(double mm)
        {
            IntPtr hDC = IntPtr.Zero;
            try
            {
                // This default stays in use when GetDC fails.
                double pixPerMM = 3.7795275590551185;
                hDC = ResolutionAdapterHelper.GetDC(IntPtr.Zero);
                if (hDC != IntPtr.Zero)
                {
                    double HorizontalWidth = ResolutionAdapterHelper.GetDeviceCaps(hDC, (int)MainWindow.DeviceCap.HORZSIZE);
                    double horizontalSize = ResolutionAdapterHelper.GetDeviceCaps(hDC, (int)MainWindow.DeviceCap.HORZRES);
                    double HorizontalDPI = ResolutionAdapterHelper.GetDeviceCaps(hDC, (int)MainWindow.DeviceCap.LOGPIXELSX);
                    PublicResources.Instance.ErrorReportService?.Invoke(
                        string.Format("No Error, just Info: Primary Screen\n" +
                        "  physical width = {0:F1} [mm]\n" +
                        "  pixel horizontal = {1:F0}\n" +
                        "  dpi horizontal = {2:F1}",
                        HorizontalWidth, horizontalSize, HorizontalDPI));
                    // The DPI correction is only the square root of 96/DPI, so icons shrink less
                    // than full DIP scaling would make them. Example: 1920 px over 344 mm at 144
                    // dpi gives 5.58 * 0.816, about 4.56 px per mm.
                    pixPerMM = (horizontalSize / HorizontalWidth) * System.Math.Sqrt(96 / HorizontalDPI);
                }
                // Adding 0.5 before the int cast rounds to the nearest pixel for non-negative
                // input. Negative sizes are truncated toward zero instead.
                int presize = (int)(mm * pixPerMM + 0.5);
                // Odd sizes are rounded up to the next even number, so the result is always even.
                // Example: 5 mm at 3.78 px/mm gives 18.9 + 0.5, truncated to 19, then 19 + 1 = 20.
                int size = presize + presize % 2;
                return size;
            }
            catch (Exception ex)
            {
                var errstring = string.Format("Exception: {0}\nSource: {1}\nTrace: {2}", ex.Message, ex.Source, ex.StackTrace);
                PublicResources.Instance.ErrorReportService?.Invoke(errstring);
                // On failure this returns a fixed 20, which is even like the normal results.
                return 20d;
            }
            finally
            {
                if (hDC != IntPtr.Zero)
                    ResolutionAdapterHelper.ReleaseDC(IntPtr.Zero, hDC);
            }
        }
    }
    // ----- ↑↑↑ ------ ↑↑↑↑ ------ ↑↑↑↑↑↑ --- ↑↑↑↑↑ ResolutionAdapterHelper ↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑ --- ↑↑↑↑↑↑ --- ↑↑↑↑↑↑ ------ ↑↑↑↑ ------ ↑↑↑ ------ ↑↑↑

    // ----- ↓↓↓ ------ ↓↓↓↓ ------ ↓↓↓↓↓↓ --- ↓↓↓↓↓ WindowHelper ↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓ --- ↓↓↓↓↓↓ --- ↓↓↓↓↓↓ ------ ↓↓↓↓ ------ ↓↓↓ ------ ↓↓↓
    public static class WindowHelper
    {
        //The GetWindowLong function returns the 32-bit (DWORD) value
        //at the specified offset into the extra window memory of the specified window.
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 GetWindowLong(IntPtr hWnd, Int32 nIndex);

        // The SetWindowLong function changes an attribute of the specified window.
        // The function also sets the 32-bit(long) value at the specified offset into the extra window memory.
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 SetWindowLong(IntPtr hWnd, Int32 nIndex, Int32 dwNewLong);

        //SetWindowLong function value to be set:

        //Sets a new window style
        private const Int32 GWL_STYLE = (-16);

        //Sets the maximize button control.
        const int WS_MAXIMIZEBOX = 0x10000;
        //Sets the minimize button control.
        const int WS_MINIMIZEBOX = 0x20000;

        //Sets the system "Window"-Menu of the title bar.
        const int WS_SYSMENU = 0x80000;

        /// <summary>
        /// disables the minimize button of the <paramref name="win"/>
        /// </summary>
        /// <param name="win">the Window to disable the Button on</param>
        public static void DisableMinimizeButton(Window win)
        {
            WindowInteropHelper helper = new WindowInteropHelper(win);
            // The window handle exists only after the window has been created. Calling this before
            // that passes a zero handle.
            Int32 value = WindowHelper.GetWindowLong(helper.Handle, GWL_STYLE);
            //Disables the minimize button of our form.
            WindowHelper.SetWindowLong(helper.Handle, GWL_STYLE, value & ~WS_MINIMIZEBOX);
        }


        /// <summary>
        /// disables the close button of the <paramref name="win"/>
        /// </summary>
        /// <param name="win">the Window to disable the Button on</param>
        public static void DisableCloseButton(Window win)
        {
            WindowInteropHelper helper = new WindowInteropHelper(win);
            Int32 value = WindowHelper.GetWindowLong(helper.Handle, GWL_STYLE);
            // Clearing WS_SYSMENU removes the whole system menu from the title bar, which also
            // hides the close button.
            WindowHelper.SetWindowLong(helper.Handle, GWL_STYLE, value & ~WS_SYSMENU);

        }
    }
    // ----- ↑↑↑ ------ ↑↑↑↑ ------ ↑↑↑↑↑↑ --- ↑↑↑↑↑ WindowHelper ↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑ --- ↑↑↑↑↑↑ --- ↑↑↑↑↑↑ ------ ↑↑↑↑ ------ ↑↑↑ ------ ↑↑↑

    // ----- ↓↓↓ ------ ↓↓↓↓ ------ ↓↓↓↓↓↓ --- ↓↓↓↓↓ VisualHelper ↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓↓ --- ↓↓↓ ------ ↓↓↓ ------ ↓↓↓↓ ------ ↓↓↓ ------ ↓↓↓
    public static class VisualHelper
    {
        /// <summary>
        /// returns the child of type <typeparamref name="T"/><br></br>
        /// will return the first found Child of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">the type to search for</typeparam>
        /// <param name="parent">the <c>DependencyObject</c> to search within</param>
        /// <returns>the found child of type <typeparamref name="T"/></returns>
        public static T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // The search is depth first and returns the first match in child order. The match
                // may be the parent's own subtree before later siblings.
                if (child != null && child is T)
                    return (T)child;
                else
                {
                    T childOfChild = VisualHelper.GetVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        public static void GetVisualChildren<T>(DependencyObject parent, List<T> children)
            where T : DependencyObject
        {
            // Results are appended to the given list, which is not cleared first. A null list or
            // parent does nothing.
            if (children == null || parent == null)
                return;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Once a child matches, its own descendants are not searched, so nested matches
                // are not collected.
                if (child != null && child is T)
                    children.Add(child as T);
                else if (child != null)
                    VisualHelper.GetVisualChildren(child, children);
            }
        }


        /// <summary>
        /// returns the focused child of type <typeparamref name="T"/><br></br>
        /// from <kbd>https://stackoverflow.com/questions/1269260/wpf-finding-focused-element</kbd>
        /// </summary>
        /// <typeparam name="T">the type to search for</typeparam>
        /// <param name="parent">the <c>DependencyObject</c> to search within</param>
        /// <returns>the found child of type <typeparamref name="T"/></returns>
        public static T GetFocusedChild<T>(DependencyObject parent) where T : Control
        {
            if (parent == null)
                return null;
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // A child of type T that is not focused is searched further, so a focused control
                // nested inside another T is still found.
                if (child != null && child is T && (child as T).IsFocused)
                    return child as T;
                else if (child != null)
                {
                    T childOfChild = GetFocusedChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// returns a parent of the specified type 
        /// </summary>
        /// <typeparam name="T">must be a DependencyObject</typeparam>
        /// <param name="child">DependencyObject asking for a Visual Tree parent</param>
        /// <returns>returns the parent of type T of tree else null</returns>
        public static T GetVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            // The starting element itself is never returned, even when it is of type T. A null
            // child is not checked before this call.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null)
            {
                // The walk stops at the nearest matching ancestor. If none is found it reaches the
                // root and returns null.
                if (parent is T)
                    break;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// find the DataGridColumnHeaders in a DataGrid which usually is not visible, since they are realized lazily
        /// from <kbd>https://stackoverflow.com/questions/556960/how-do-i-find-a-wpf-datagrid-control-in-the-visual-tree</kbd> 
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">if the <paramref name="parent"/> is null</exception>
        public static List<DataGridColumnHeader> GetDataGridColumnHeaders(DependencyObject parent)
        {
            // Unlike the other searches, a null parent throws here instead of returning an empty
            // result.
            if (parent == null)
                throw new ArgumentNullException("parent");

            var result = new List<DataGridColumnHeader>();
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var current = VisualTreeHelper.GetChild(parent, i);
                // Headers are not searched further, so headers nested inside a header are not
                // collected.
                if (current is DataGridColumnHeader)
                {
                    result.Add(current as DataGridColumnHeader);
                }
                else if (current != null)
                {
                    // Each level builds and copies its own list.
                    result.AddRange(VisualHelper.GetDataGridColumnHeaders(current));
                }
            }

            return result;
        }
    }
    // ----- ↑↑↑ ------ ↑↑↑↑ ------ ↑↑↑↑↑↑ --- ↑↑↑↑↑ VisualHelper ↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑↑ --- ↑↑↑ ------ ↑↑↑ ------ ↑↑↑↑ ------ ↑↑↑ ------ ↑↑↑


    public class DrawingHelper
    {
        public void GetImage(string fullpath)
        {
            // A missing file does nothing and no exception is thrown.
            if (System.IO.File.Exists(fullpath))
            {
                var f = System.Drawing.Icon.ExtractAssociatedIcon(fullpath);
            }
        }
    }
}
