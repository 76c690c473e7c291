namespace BrareRio.WPF
{
    /// <summary>
    /// Screen helpers of the main window.
    /// </summary>
    public static class MainWindow
    {
        /// <summary>The GDI GetDeviceCaps indices the resolution helpers read.</summary>
        public enum DeviceCap
        {
            HORZSIZE = 4,
            VERTSIZE = 6,
            HORZRES = 8,
            VERTRES = 10,
            LOGPIXELSX = 88,
            LOGPIXELSY = 90
        }
    }
}
