// Part of the SpreadsheetLight stand-in: gathers the styles of a workbook being saved into its stylesheet (not a type of the library's API).
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;

namespace SpreadsheetLight
{
    internal class StyleTable
    {
        private readonly Dictionary<string, uint> _formats = new Dictionary<string, uint>();
        private readonly List<SLStyle> _styles = new List<SLStyle>();

        /// <summary>The cell format index of the style; format 0 is the plain default.</summary>
        public uint IndexOf(SLStyle style)
        {
            if (!_formats.TryGetValue(style.Key, out uint index))
            {
                _styles.Add(style);
                index = (uint)_styles.Count;
                _formats.Add(style.Key, index);
            }
            return index;
        }

        public Stylesheet ToStylesheet()
        {
            NumberingFormats numberingFormats = new NumberingFormats();
            Dictionary<string, uint> formatIds = new Dictionary<string, uint>();
            Fonts fonts = new Fonts(newFont(null));
            // Fills 0 and 1 are reserved by the file format (none and gray125).
            Fills fills = new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }),
                                    new Fill(new PatternFill { PatternType = PatternValues.Gray125 }));
            CellFormats cellFormats = new CellFormats(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 });

            foreach (SLStyle style in _styles)
            {
                CellFormat format = new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 };
                if (!string.IsNullOrEmpty(style.FormatCode))
                {
                    // Custom number formats take ids from 164 on.
                    if (!formatIds.TryGetValue(style.FormatCode, out uint id))
                    {
                        id = 164 + (uint)formatIds.Count;
                        formatIds.Add(style.FormatCode, id);
                        numberingFormats.Append(new NumberingFormat { NumberFormatId = id, FormatCode = style.FormatCode });
                    }
                    format.NumberFormatId = id;
                    format.ApplyNumberFormat = true;
                }
                if (style.FontColor != null || style.FontThemeColor != null)
                {
                    DocumentFormat.OpenXml.Spreadsheet.Color color = style.FontColor != null
                        ? new DocumentFormat.OpenXml.Spreadsheet.Color { Rgb = argb(style.FontColor.Value) }
                        : new DocumentFormat.OpenXml.Spreadsheet.Color { Theme = (uint)style.FontThemeColor.Value };
                    fonts.Append(newFont(color));
                    format.FontId = (uint)fonts.ChildElements.Count - 1;
                    format.ApplyFont = true;
                }
                if (style.Fill.Pattern != null)
                {
                    fills.Append(new Fill(new PatternFill(
                        new ForegroundColor { Rgb = argb(style.Fill.ForegroundColor) },
                        new BackgroundColor { Rgb = argb(style.Fill.BackgroundColor) }) { PatternType = style.Fill.Pattern.Value }));
                    format.FillId = (uint)fills.ChildElements.Count - 1;
                    format.ApplyFill = true;
                }
                cellFormats.Append(format);
            }

            fonts.Count = (uint)fonts.ChildElements.Count;
            fills.Count = (uint)fills.ChildElements.Count;
            cellFormats.Count = (uint)cellFormats.ChildElements.Count;
            Stylesheet stylesheet = new Stylesheet();
            if (formatIds.Count > 0)
            {
                numberingFormats.Count = (uint)formatIds.Count;
                stylesheet.Append(numberingFormats);
            }
            // Only the one empty border is written, and every cell format points to it, so styles
            // saved by this stub never have borders, unlike SpreadsheetLight, whose styles can set
            // them.
            stylesheet.Append(fonts, fills,
                new Borders(new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder())) { Count = 1 },
                new CellStyleFormats(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 }) { Count = 1 },
                cellFormats,
                new CellStyles(new CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 }) { Count = 1 });
            return stylesheet;
        }

        private static Font newFont(DocumentFormat.OpenXml.Spreadsheet.Color color)
        {
            Font font = new Font();
            // Every font this stub writes is Calibri 11 and differs only in colour, since SLStyle
            // here holds no font name, size or weight, unlike SpreadsheetLight, whose styles can
            // set them.
            font.Append(new FontSize { Val = 11 });
            if (color != null)
                font.Append(color);
            font.Append(new FontName { Val = "Calibri" }, new FontFamilyNumbering { Val = 2 });
            return font;
        }

        private static HexBinaryValue argb(System.Drawing.Color color)
        {
            return HexBinaryValue.FromString(color.ToArgb().ToString("X8"));
        }
    }
}
