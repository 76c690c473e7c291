using System.Reflection;

namespace BrareRio.WPF
{
    /// <summary>
    /// The screen resolution the drawing code scales its pixel sizes by: DpiX/DpiY in dots per
    /// inch, DpiFactor = DpiX / 96, PtFactor the device-independent units per typographic point.
    /// </summary>
    public class ResolutionAdapter
    {
        private static ResolutionAdapter _instance;
        public static ResolutionAdapter Instance => _instance ?? (_instance = new ResolutionAdapter());

        private ResolutionAdapter()
        {
            DpiX = SystemDpi("DpiX");
            DpiY = SystemDpi("DpiY");
        }

        /// <summary>The system DPI WPF runs with; 96 where it cannot be read (or where WPF is not there).</summary>
        private static double SystemDpi(string name)
        {
            try
            {
                var p = System.Type.GetType("System.Windows.SystemParameters, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35")?.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static);
                if (p?.GetValue(null) is int dpi && dpi > 0)
                    return dpi;
            }
            catch (System.Exception)
            {
            }
            return 96.0;
        }

        public double DpiX { get; }

        public double DpiY { get; }

        public double DpiFactor => DpiX / 96.0;

        public double PtFactor => 96.0 / 72.0;
    }
}
