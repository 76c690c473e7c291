// Stand-in for SpreadsheetLight (SpreadsheetLight.SLStyle): not the library's code, written from the callers.
using System.Drawing;

namespace SpreadsheetLight
{
    /// <summary>
    /// A cell style: number format, font colour and fill. A style is copied when it is set on a
    /// cell or column, so later changes to the object do not reach cells already styled.
    /// </summary>
    public class SLStyle
    {
        internal SLStyle()
        {
        }

        /// <summary>Number format code, e.g. "#,##0.00"; null keeps the general format.</summary>
        public string FormatCode { get; set; }

        public SLFill Fill { get; private set; } = new SLFill();

        internal Color? FontColor { get; private set; }
        internal SLThemeColorIndexValues? FontThemeColor { get; private set; }

        public void SetFontColor(Color color)
        {
            FontColor = color;
            FontThemeColor = null;
        }

        public void SetFontColor(SLThemeColorIndexValues themeColor)
        {
            FontThemeColor = themeColor;
            FontColor = null;
        }

        internal SLStyle Clone()
        {
            SLStyle copy = (SLStyle)MemberwiseClone();
            copy.Fill = Fill.Clone();
            return copy;
        }

        /// <summary>Two styles with the same key share one cell format in the saved workbook.</summary>
        internal string Key
        {
            get
            {
                return string.Join("|", FormatCode ?? "", FontColor?.ToArgb().ToString() ?? "", FontThemeColor?.ToString() ?? "",
                    Fill.Pattern?.ToString() ?? "", Fill.ForegroundColor.ToArgb(), Fill.BackgroundColor.ToArgb());
            }
        }
    }
}
