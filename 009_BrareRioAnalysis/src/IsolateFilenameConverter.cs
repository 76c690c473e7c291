using System;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;
using System.Collections.Generic;

// auto-named xml-namespace
[assembly: XmlnsDefinition("http://schemas.example/2011/anacad/core", "BrareRio.Analysis")]

namespace BrareRio.Analysis
{
    /// <summary>
    /// Converter that trims full-path filenames to only the file-name without extension!
    /// </summary>
    [Localizability(LocalizationCategory.NeverLocalize)]
    public sealed class IsolateFilenameConverter : IValueConverter 
    {
        /// <summary>
        /// values going to the ui
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            // Accepts a single string or an ICollection<string>. Any other value, including null,
            // throws ArgumentException.
            if( value is string )
            {
                string pathOrFilename = value as string;

                // A blank or white-space string becomes empty instead of being passed to Path.
                if( string.IsNullOrWhiteSpace(pathOrFilename) )
                {
                    return string.Empty;
                }                               
                // Example: "C:\Tmpl\Slab.pririvia" becomes "Slab".
                return Path.GetFileNameWithoutExtension(pathOrFilename);                
            }
            else if (value is ICollection<string>)
            {
                int nCount = (value as ICollection<string>).Count;
                if (nCount > 0)
                {
                    // A non-empty collection yields a new list, so later changes to the source
                    // show only after the binding converts again.
                    List<string> convertedPaths = new List<string>(nCount);
                    (value as ICollection<string>).ForEach(t => convertedPaths.Add(Path.GetFileNameWithoutExtension(t)));
                    return convertedPaths;
                }
                else
                {
                    // An empty collection is returned as the same object, not a copy.
                    return value;
                }
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// values given from ui
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            // Only one-way bindings can use this converter; writing back throws.
            throw new NotImplementedException();
        }
    }
}
