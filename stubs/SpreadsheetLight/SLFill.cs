// Stand-in for SpreadsheetLight (SpreadsheetLight.SLFill): not the library's code, written from the callers.
using Color = System.Drawing.Color;
using DocumentFormat.OpenXml.Spreadsheet;

namespace SpreadsheetLight
{
    /// <summary>The pattern fill of a cell style.</summary>
    public class SLFill
    {
        internal PatternValues? Pattern { get; private set; }
        internal Color ForegroundColor { get; private set; }
        internal Color BackgroundColor { get; private set; }

        public void SetPattern(PatternValues patternType, Color foregroundColor, Color backgroundColor)
        {
            Pattern = patternType;
            ForegroundColor = foregroundColor;
            BackgroundColor = backgroundColor;
        }

        internal SLFill Clone()
        {
            return (SLFill)MemberwiseClone();
        }
    }
}
