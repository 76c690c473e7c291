/*
 * Hides an element bound to a section number when that number is 0, and shows it otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Converts from cross section assignment to visibility
    /// </summary>
    [ValueConversion( typeof( int ), typeof( Visibility ) )]
    [Localizability( LocalizationCategory.NeverLocalize )]
    public sealed class PartCrossSectionVisibility : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // Section number 0 gives Collapsed; any other number, such as 3 or -1, gives Visible.
            return ( ( value as int? ).Value == 0 ) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
