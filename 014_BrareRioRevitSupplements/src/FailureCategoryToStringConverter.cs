/*
 * Turns a failure code and a count, supplied together by a WPF multi-binding, into a localised
 * label from the shared text resources, picking the singular or plural key by count and falling
 * back to a category-less text when the inputs don't fit.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BrareRio.Analysis.Texts;
namespace BrareRio.Revit.Supplements
{
    /// <summary>
    /// <see cref="IMultiValueConverter"/> converting a <see cref="FailureHandler.FailureCode"/> and a count
    /// into the localised string that describes the type of problem with a correctly
    /// attached plural 's'.
    /// </summary>
    public sealed class FailureCategoryToStringConverter : System.Windows.Data.IMultiValueConverter
    {
        public object? Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo? culture)
        {
            // Needs at least two values, with a boxed int as the count; values past the second are
            // ignored, and a null or non-int count takes the fallback branch.
            if (value.Length > 1 && value[0] is FailureHandler.FailureCode and var Code && value[1] is int and var Count)
            {
                // Only counts above one are plural, so 0 and 1 both give the singular key, for
                // example STR_WARNING.
                bool many = Count > 1;
                TextResources resources = TextResources.Instance;
                // Codes other than the three named ones get the general message text, whatever the
                // count.
                return Code switch
                {
                    FailureHandler.FailureCode.Error => many ? resources.GetString("STR_ERRORS") : resources.GetString("STR_ERRORS"),
                    FailureHandler.FailureCode.Warning => many ? resources.GetString("STR_WARNINGS") : resources.GetString("STR_WARNING"),
                    FailureHandler.FailureCode.Information => many ? resources.GetString("STR_INFORMATIONS") : resources.GetString("STR_INFORMATION"),
                    _ => resources.GetString("STR_GENERAL_MESSAGE")
                };
            }
            else
            {
                return TextResources.Instance.GetString("FEAX_EXPORT_FAILURE_WITHOUT_CATEGORY");
            }
        }

        /// <summary>
        /// The binding must be one-way, since any write back to the source throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo? culture) => throw new NotSupportedException();
    }
}
