using System.Collections.Generic;
using System.Windows;

namespace BrareRio.WPF
{
    /// <summary>
    /// Places dialogs: a window of a kind already seen opens where the last one of that kind was
    /// closed; a given position places it there.
    /// </summary>
    public class WindowPlacingManager
    {
        private static WindowPlacingManager _instance;
        public static WindowPlacingManager Instance => _instance ?? (_instance = new WindowPlacingManager());

        private readonly Dictionary<string, Point> _lastPlacements = new Dictionary<string, Point>();

        private WindowPlacingManager()
        {
        }

        public void Manage(Window window)
        {
            string key = window.GetType().FullName;
            if (_lastPlacements.TryGetValue(key, out Point p))
                place(window, p.X, p.Y);
            window.Closed += (s, e) => _lastPlacements[key] = new Point(window.Left, window.Top);
        }

        public void Manage(Window window, double left, double top)
        {
            place(window, left, top);
            string key = window.GetType().FullName;
            window.Closed += (s, e) => _lastPlacements[key] = new Point(window.Left, window.Top);
        }

        private static void place(Window window, double left, double top)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = left;
            window.Top = top;
        }
    }
}
