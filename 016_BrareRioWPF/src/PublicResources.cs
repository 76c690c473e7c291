using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BrareRio.WPF
{
    /// <summary>
    /// The resources and services the WPF parts share; the host sets the services at start-up.
    /// </summary>
    public class PublicResources
    {
        private static PublicResources _instance;
        public static PublicResources Instance => _instance ?? (_instance = new PublicResources());

        private PublicResources()
        {
        }

        /// <summary>Checks a condition and reports the text when it fails.</summary>
        public Action<bool, string> AssertService { get; set; }

        /// <summary>Reports an error text.</summary>
        public Action<string> ErrorReportService { get; set; }

        /// <summary>Reports an informational text.</summary>
        public Action<string> StandardMessageService { get; set; }

        // kept as object so the class loads where WPF does not (Mono): the host sets its services
        private static object _resDictionary;
        private static object _themesResourceDictionary;

        /// <summary>
        /// The shared brushes, pens, styles and cursors, by key. The part ships no resource
        /// dictionary of its own: what the host or a caller adds here is found.
        /// </summary>
        public static ResourceDictionary ResDictionary => (ResourceDictionary)(_resDictionary ?? (_resDictionary = new ResourceDictionary()));

        /// <summary>The control styles (e.g. "SketchAreaStyle"), by key.</summary>
        public static ResourceDictionary ThemesResourceDictionary => (ResourceDictionary)(_themesResourceDictionary ?? (_themesResourceDictionary = new ResourceDictionary()));

        /// <summary>The brush of that key; a missing one is a blank (transparent) placeholder.</summary>
        public static Brush GetBrush(string key) => ResDictionary[key] as Brush ?? Brushes.Transparent;

        /// <summary>The pen of that key; a missing one is a blank (transparent) placeholder.</summary>
        public static Pen GetPen(string key) => ResDictionary[key] as Pen ?? new Pen(Brushes.Transparent, 1.0);

        /// <summary>The cursor of that key; null (the default cursor) when there is none.</summary>
        public Cursor GetCursor(string key) => ResDictionary[key] as Cursor;

        /// <summary>A text of the part's own resources (BrareRio.WPF.Properties.Resources); the key when there is none.</summary>
        public string GetString(string key) =>
            Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture) ?? key;
    }
}
