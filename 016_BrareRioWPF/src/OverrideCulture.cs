using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace BrareRio.WPF
{
    /// <summary>
    /// The UI culture the add-ins show their dialogs in, which may differ from the thread's (the
    /// host sets it from the user's language option at start-up).
    /// </summary>
    public static class OverrideCulture
    {
        public static CultureInfo Instance { get; set; }

        /// <summary>
        /// Loads a dialog's XAML under the override culture and gives the element that language,
        /// so localized resources and bindings follow it. Without an override it just loads.
        /// </summary>
        public static void InitializeComponent(FrameworkElement element, Action initializeComponent)
        {
            var culture = Instance;
            if (culture == null)
            {
                initializeComponent();
                return;
            }
            var thread = Thread.CurrentThread;
            var savedUI = thread.CurrentUICulture;
            var saved = thread.CurrentCulture;
            try
            {
                thread.CurrentUICulture = culture;
                thread.CurrentCulture = culture;
                if (element != null)
                    element.Language = XmlLanguage.GetLanguage(culture.IetfLanguageTag);
                initializeComponent();
            }
            finally
            {
                thread.CurrentUICulture = savedUI;
                thread.CurrentCulture = saved;
            }
        }
    }
}
