using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace BrareRio.WPF
{
    /// <summary>
    /// Localization settings attached to XAML elements. DesignCulture is the language an element
    /// shows in the designer; at run time the override culture applies instead.
    /// </summary>
    public static class LocalizeDictionary
    {
        public static readonly DependencyProperty DesignCultureProperty =
            DependencyProperty.RegisterAttached("DesignCulture", typeof(string), typeof(LocalizeDictionary),
                new PropertyMetadata(null, OnDesignCultureChanged));

        public static string GetDesignCulture(DependencyObject obj) => (string)obj.GetValue(DesignCultureProperty);

        public static void SetDesignCulture(DependencyObject obj, string value) => obj.SetValue(DesignCultureProperty, value);

        private static void OnDesignCultureChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is FrameworkElement element && DesignerProperties.GetIsInDesignMode(element) && e.NewValue is string culture && culture.Length > 0)
                element.Language = XmlLanguage.GetLanguage(culture);
        }
    }
}
