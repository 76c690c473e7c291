// Stand-in for SpreadsheetLight (SpreadsheetLight.SLThemeColorIndexValues): not the library's code, written from the callers.
namespace SpreadsheetLight
{
    /// <summary>Colours of the workbook theme, by their theme index as a cell font refers to it.</summary>
    public enum SLThemeColorIndexValues
    {
        /// <summary>The theme's dark text colour (theme index 1).</summary>
        Dark1Color = 1,
    }
}
