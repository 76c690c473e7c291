using System;
using System.Windows;
using System.Windows.Data;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Converts an objects value into it's list index. 
    /// You need to pass two arguments: the value of your item, and
    /// the complete source list (ObservableCollection of strings).
    /// </summary>
    public sealed class ObjectNumberToListIndexConverter : IMultiValueConverter
    {
        public object Convert( object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // An ObservableCollection<string> passes as Collection<string>. Unset or wrongly typed
            // inputs give -1.
            if ( value.Length == 2 && value[0] is int? && value[1] is System.Collections.ObjectModel.Collection<string> )
            {
                // The trailing space keeps 1 from matching "12   R30/50".
                string key = ( value[0] as int? ).Value.ToString() + " ";
                System.Collections.ObjectModel.Collection<string> list = value[1] as System.Collections.ObjectModel.Collection<string>;
                int idx = 0;
                foreach ( var s in list )
                {
                    if ( s.StartsWith( key ) )
                    {
                        break;
                    }
                    idx++;
                }
                // Not found returns -1, which leaves the combo box with no selection.
                if ( idx == list.Count )
                {
                    idx = -1;
                }
                return idx;
            }
            return -1;
        }

        public object[] ConvertBack( object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
