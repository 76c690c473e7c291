// Brings a window of the add-in to the front (missing from the repo): written from its caller
// SlabDesignCmd, which raises the analysis task monitor after starting a calculation.
using System.Linq;
using System.Windows;

namespace BrareRio.Analysis
{
    public static class WindowsHelper
    {
        /// <summary>
        /// Activates the open window with the given title; does nothing when none is open. May be
        /// called from any thread: the work runs on the windows' dispatcher.
        /// </summary>
        public static void MoveInFront(string title)
        {
            var app = System.Windows.Application.Current;
            if (app == null)
                return;
            app.Dispatcher.Invoke(() =>
            {
                Window window = app.Windows.OfType<Window>().FirstOrDefault(w => w.Title == title);
                if (window == null)
                    return;
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;
                window.Activate();
            });
        }
    }
}
