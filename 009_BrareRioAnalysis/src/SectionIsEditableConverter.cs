/*
 * Decides from three bound values whether a section's edit buttons are enabled: a lock flag, the
 * section number, and the dictionary of loaded sections.
 */
using System;
using System.Windows;
using System.Windows.Data;
using BrareRio.Analysis.Data;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Multi Binding of cross section disables the buttons when neccessary...
    /// </summary>
    [Localizability( LocalizationCategory.NeverLocalize )]
    public sealed class SectionIsEditableConverter : IMultiValueConverter
    {
        public SectionIsEditableConverter() : base()
        {
        }

        public object Convert( object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // The values must come in this order: lock flag, section number, dictionary. Any other
            // count or type falls through to false.
            if ( value.Length == 3 && value[1] is int?
                && value[2] is CrossSectionDictionary )
            {
                // A locked dialog disables editing before any lookup. A value[0] that is not a true bool counts as locked.
                if ( ( value[0] as bool? ) != true )
                {
                    return false;
                }

                CrossSectionDictionary dict = value[2] as CrossSectionDictionary;
                int number = ( value[1] as int? ).Value;
                // A number that is not in the dictionary also reaches the final false.
                if ( dict.ContainsKey( number ) )
                {
                    Type csType = dict[number].GetType();
                    // The type is compared exactly, so only CrossSectionUnspecified itself is
                    // excluded here.
                    if ( csType == typeof( CrossSectionUnspecified ) )
                    {
                        return false;
                    }
                    else
                    {
                        // Every other section type found in the dictionary enables editing.
                        return csType != null;
                    }
                }
            }
            return false;
        }

        public object[] ConvertBack( object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
