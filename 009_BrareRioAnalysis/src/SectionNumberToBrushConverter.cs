/*
 * Picks the symbol brush for a section number by looking up the section's type in the dictionary
 * of loaded sections. Fixed shapes get a shared brush from CrossSectionDrawingBrushCache.
 * Polygonal sections get a brush drawn from their own geometry. Every other case ends with the
 * warning brush.
 */
using System;
using System.Windows;
using System.Windows.Data;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.UI;
using BrareRio.WPF;

namespace BrareRio.Analysis
{
    [Localizability( LocalizationCategory.NeverLocalize )]
    public sealed class SectionNumberToBrushConverter : IMultiValueConverter
    {
        public object Convert( object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            try
            {
                // Expects exactly two values: the section number first, then the dictionary.
                if ( value.Length == 2 && value[0] is int? )
                {
                    if ( ( value[0] as int? ).HasValue && value[1] is CrossSectionDictionary )
                    {
                        CrossSectionDictionary dict = value[1] as CrossSectionDictionary;
                        int number = ( value[0] as int? ).Value;
                        if ( dict.ContainsKey( number ) )
                        {
                            // Cases are tested from top to bottom, so an object that matches more
                            // than one pattern gets the brush of the first case it matches.
                            switch ( dict[number] )
                            {
                                case CrossSectionRectangularTBeam _:
                                    return CrossSectionDrawingBrushCache.Instance.TBeamDrawingBrush;
                                case CrossSectionRectangularBeam _:
                                    return CrossSectionDrawingBrushCache.Instance.RectBeamDrawingBrush;
                                case CrossSectionRectangularColumn _:
                                    return CrossSectionDrawingBrushCache.Instance.RectColumnDrawingBrush;
                                case CrossSectionCircular _:
                                    return CrossSectionDrawingBrushCache.Instance.AnnularDrawingBrush;
                                // Polygonal outlines differ from section to section, so their
                                // brush is built on each call instead of being taken from the
                                // cache.
                                case CrossSectionPolygonal p:
                                    return CrossSectionSketch.CreateCrossSectionBrush( number, p );
                                case CrossSectionSteelProfile _:
                                    return CrossSectionDrawingBrushCache.Instance.SteelProfileDrawingBrush;
                                case CrossSectionUnspecified _:
                                    return CrossSectionDrawingBrushCache.Instance.UnspecifiedProfileDrawingBrush;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The exception is only logged. Control then falls through to the warning brush,
                // so the binding still gets a brush.
                Application.Instance.logError( string.Format( "SectionNumberToBrushConverter: Unexspected Exception:\n{0}", ex.Message ) );
            }
            // Reached for a wrong value count, a null number, a number missing from the
            // dictionary, a type with no case, or a caught exception.
            return CrossSectionDrawingBrushCache.Instance.MissingProfileDrawingBrush;
        }

        public object[] ConvertBack( object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
