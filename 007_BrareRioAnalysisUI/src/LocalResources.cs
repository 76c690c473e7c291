using System;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Media;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// The texts and brushes of the analysis UI, and the help viewer the host sets at start-up.
    /// </summary>
    public class LocalResources
    {
        private static LocalResources _instance;
        public static LocalResources Instance => _instance ?? (_instance = new LocalResources());

        private ResourceManager _rm;
        private CultureInfo _culture;

        private LocalResources()
        {
            _rm = Properties.Resources.ResourceManager;
            _culture = Properties.Resources.Culture;
        }

        /// <summary>The culture of the texts; null means the current UI culture.</summary>
        public CultureInfo UICulture
        {
            get => _culture;
            set => _culture = value;
        }

        /// <summary>Opens a help page given by its path below the help root.</summary>
        public Action<string> HelpPageViewer { get; set; }

        /// <summary>A missing text or a failed lookup returns the key itself.</summary>
        public string GetString(string resname)
        {
            try
            {
                return _rm?.GetString(resname, _culture) ?? resname;
            }
            catch (Exception)
            {
                return resname;
            }
        }

        /// <summary>A brush of the application's resources; null (no fill) when it has none by that key.</summary>
        public static Brush GetBrush(string key) => System.Windows.Application.Current?.TryFindResource(key) as Brush;
    }
}
