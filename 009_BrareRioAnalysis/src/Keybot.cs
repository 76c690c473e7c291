using System;
using Autodesk.Revit.UI;

namespace BrareRio.UI
{
    /// <summary>
    /// Types keyboard shortcuts into the host's main window, as the user would, to start an input
    /// mode of the host (e.g. "CS" create similar, "LI" line).
    /// </summary>
    public static class Keybot
    {
        public static void PressKeys(UIApplication app, string keys)
        {
            if (app == null || string.IsNullOrEmpty(keys))
                return;
            Application.Instance.logDebug("Keybot: pressing " + keys);
            // Without a main window there is nothing to type into.
            if (app.MainWindowHandle == IntPtr.Zero)
                return;
            System.Windows.Forms.SendKeys.SendWait(keys);
        }
    }
}
