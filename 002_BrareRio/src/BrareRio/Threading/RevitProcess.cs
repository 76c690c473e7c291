/*
 * Tracks the running Revit process and shows or hides two panes of its main window. One lazily
 * created instance records the process and main window handle when it is built. The pane getters
 * search the main window's direct children through UI Automation by automation ID and cache the
 * handle they find, so later calls reuse it. The toggle methods call ShowWindow and then flip
 * static flags, and the cursor method sets the system app-starting cursor.
 */
using System;
using System.Diagnostics;
using System.Windows.Automation;
using System.Windows.Interop;

namespace BrareRio.Threading
{
  public sealed partial class RevitProcess
  {
    private const int SW_HIDE = 0;
    private const int SW_SHOW = 5;
    private const int IDC_APPSTARTING = 32650;

    private static RevitProcess s_pInstance = null;

    private static bool bIsPropertiesMinimized;
    private static bool bIsManhattenPropertyMinimized;

    private IntPtr m_mainWindowHandle;
    private IntPtr m_propertiesWindowHandle;
    private IntPtr m_projectWindowHandle;
    private Process m_proc;

    private RevitProcess()
    {
      Process proc = Process.GetCurrentProcess();
      // Outside a process named Revit both fields stay unset, so getMainWindowHandle yields a null
      // pointer and setMainWindowAsOwner does nothing.
      if (proc.ProcessName == "Revit")
      {
        m_proc = proc;
        m_mainWindowHandle = proc.MainWindowHandle;
      }
    }

    public static RevitProcess instance()
    {
      if (s_pInstance == null)
      {
        s_pInstance = new RevitProcess();
      }

      return s_pInstance;
    }

    public unsafe HWND__* getMainWindowHandle()
    {
      return (HWND__*)m_mainWindowHandle.ToPointer();
    }

    public unsafe void* getMainWindowVoidHandle()
    {
      return m_mainWindowHandle.ToPointer();
    }

    public unsafe IntPtr getMainWindowPtr()
    {
      IntPtr ptr = new IntPtr(m_mainWindowHandle.ToPointer());
      return ptr;
    }

    public unsafe void setMainWindowAsOwner(System.Windows.Window window)
    {
      IntPtr ptr = new IntPtr(m_mainWindowHandle.ToPointer());
      if (ptr != IntPtr.Zero)
      {
        WindowInteropHelper helper = new WindowInteropHelper(window);
        helper.Owner = ptr;
      }
    }

    public unsafe HWND__* getPropertiesWindowHandle2()
    {
      // The search runs only while the cached handle is zero; a miss leaves it zero, so the next
      // call searches again.
      if (m_propertiesWindowHandle == IntPtr.Zero)
      {
        AutomationElement ele = AutomationElement.FromHandle(m_mainWindowHandle);
        if (ele != null)
        {
          AutomationElement me = ele.FindFirst(
            TreeScope.Children,
            new PropertyCondition(AutomationElement.AutomationIdProperty, "261"));

          if (me != null)
          {
            IntPtr hwnd = new IntPtr((int)me.GetCurrentPropertyValue(
              AutomationElement.NativeWindowHandleProperty));
            m_propertiesWindowHandle = hwnd;
          }
        }
      }
      return (HWND__*)m_propertiesWindowHandle.ToPointer();
    }

    public unsafe HWND__* getProjectWindowHandle()
    {
      if (m_projectWindowHandle == IntPtr.Zero)
      {
        AutomationElement ele = AutomationElement.FromHandle(m_mainWindowHandle);
        if (ele != null)
        {
          AutomationElement me = ele.FindFirst(
            TreeScope.Children,
            new PropertyCondition(AutomationElement.AutomationIdProperty, "260"));

          if (me != null)
          {
            IntPtr hwnd = new IntPtr((int)me.GetCurrentPropertyValue(
              AutomationElement.NativeWindowHandleProperty));
            m_projectWindowHandle = hwnd;
          }
        }
      }
      return (HWND__*)m_projectWindowHandle.ToPointer();
    }

    public unsafe void minimizeProperties()
    {
      int nCmdShow;
      if (getProjectWindowHandle() != null)
      {
        // The flag starts false, so the first call shows both panes with SW_SHOW and the second
        // call hides them.
        nCmdShow = bIsPropertiesMinimized ? SW_HIDE : SW_SHOW;
        Module1.ShowWindow(getProjectWindowHandle(), nCmdShow);
      }

      if (getPropertiesWindowHandle2() != null)
      {
        nCmdShow = bIsPropertiesMinimized ? SW_HIDE : SW_SHOW;
        Module1.ShowWindow(getPropertiesWindowHandle2(), nCmdShow);
      }
      // The flag is flipped once, after both panes are handled, so the two panes share one state;
      // it is separate from the flag that minimizeProperties2 uses.
      bIsPropertiesMinimized = bIsPropertiesMinimized ? false : true;
    }

    public unsafe void minimizeProperties2()
    {
      HWND__* hWnd = getPropertiesWindowHandle2();
      int nCmdShow;

      // This uses its own flag, so it toggles only the properties pane and keeps its own show and
      // hide order.
      nCmdShow = bIsManhattenPropertyMinimized ? SW_HIDE : SW_SHOW;
      Module1.ShowWindow(hWnd, nCmdShow);

      bIsManhattenPropertyMinimized = bIsManhattenPropertyMinimized ? false : true;
    }

    public unsafe void setBusyCursor()
    {
      // A null instance with the IDC_APPSTARTING resource ID loads the shared system cursor rather
      // than one from a module.
      Module1.SetCursor(Module1.LoadCursorW(null, (char*)IDC_APPSTARTING));
    }
  }
}
