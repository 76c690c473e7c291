// Stand-in for SpreadsheetLight (SpreadsheetLight.SLDocument): not the library's code, written from the callers over DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace SpreadsheetLight
{
    /// <summary>
    /// A workbook held in memory: sheets of cells (text, numbers, booleans) with styles, column
    /// widths and column styles. A new document has one empty sheet "Sheet1"; one sheet is the
    /// current one, which the cell calls write to. Save/SaveAs write a real .xlsx file.
    /// </summary>
    public class SLDocument : IDisposable
    {
        private const string DefaultSheetName = "Sheet1";

        private readonly List<SLWorksheet> _sheets = new List<SLWorksheet>();
        private SLWorksheet _current;
        private readonly string _path;

        public SLDocument()
        {
            _current = new SLWorksheet(DefaultSheetName);
            _sheets.Add(_current);
        }

        /// <summary>Loads the values and column widths of every sheet of an existing workbook; the first sheet is current.</summary>
        public SLDocument(string filePath)
        {
            _path = filePath;
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(filePath, false))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                SharedStringTable sharedStrings = workbookPart.SharedStringTablePart?.SharedStringTable;
                foreach (Sheet sheet in workbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    SLWorksheet worksheet = new SLWorksheet(sheet.Name);
                    WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    foreach (Column column in worksheetPart.Worksheet.Elements<Columns>().SelectMany(c => c.Elements<Column>()))
                    {
                        if (column.Width == null || column.Min == null || column.Max == null)
                            continue;
                        for (uint i = column.Min.Value; i <= column.Max.Value; i++)
                            worksheet.ColumnWidths[(int)i] = column.Width.Value;
                    }
                    // Only cell values and, above, column widths are read from the file (a formula
                    // cell gives its stored result), while styles, formulas and row settings are
                    // dropped, so Save after loading writes the values without their formatting;
                    // SpreadsheetLight keeps the loaded workbook's styles.
                    foreach (Cell cell in worksheetPart.Worksheet.Descendants<Cell>())
                    {
                        object value = readValue(cell, sharedStrings);
                        if (value != null && cell.CellReference != null)
                        {
                            var (row, col) = parseReference(cell.CellReference.Value);
                            worksheet.GetCell(row, col).Value = value;
                        }
                    }
                    _sheets.Add(worksheet);
                }
            }
            if (_sheets.Count == 0)
                _sheets.Add(new SLWorksheet(DefaultSheetName));
            _current = _sheets[0];
        }

        /// <summary>Makes the named sheet current; false when there is none of that name.</summary>
        public bool SelectWorksheet(string worksheetName)
        {
            SLWorksheet sheet = findSheet(worksheetName);
            if (sheet == null)
                return false;
            _current = sheet;
            return true;
        }

        /// <summary>Adds a sheet and makes it current; false when the name is taken or not a valid sheet name.</summary>
        public bool AddWorksheet(string worksheetName)
        {
            if (string.IsNullOrWhiteSpace(worksheetName) || worksheetName.Length > 31
                || worksheetName.IndexOfAny(new[] { '[', ']', ':', '*', '?', '/', '\\' }) >= 0
                || findSheet(worksheetName) != null)
                return false;
            _current = new SLWorksheet(worksheetName);
            _sheets.Add(_current);
            return true;
        }

        /// <summary>Removes the values of every cell of the current sheet; styles stay.</summary>
        public void ClearCellContent()
        {
            foreach (SLWorksheet.Cell cell in _current.Cells.Values)
                cell.Value = null;
        }

        public SLStyle CreateStyle()
        {
            return new SLStyle();
        }

        public bool SetCellValue(int rowIndex, int columnIndex, string data)
        {
            // In this stub the text is stored and saved as a shared string exactly as given, so a
            // string that begins with "=" stays literal text, whereas SpreadsheetLight takes such
            // a string as a formula.
            return setValue(rowIndex, columnIndex, data);
        }

        public bool SetCellValue(int rowIndex, int columnIndex, double data)
        {
            return setValue(rowIndex, columnIndex, data);
        }

        public bool SetCellValue(int rowIndex, int columnIndex, int data)
        {
            return setValue(rowIndex, columnIndex, (double)data);
        }

        public bool SetCellValue(int rowIndex, int columnIndex, long data)
        {
            return setValue(rowIndex, columnIndex, (double)data);
        }

        public bool SetCellValue(int rowIndex, int columnIndex, bool data)
        {
            return setValue(rowIndex, columnIndex, data);
        }

        public bool SetCellStyle(int rowIndex, int columnIndex, SLStyle style)
        {
            if (!isValid(rowIndex, columnIndex))
                return false;
            _current.GetCell(rowIndex, columnIndex).Style = style.Clone();
            return true;
        }

        /// <summary>Styles every cell of the rectangle between the two corners.</summary>
        public bool SetCellStyle(int startRowIndex, int startColumnIndex, int endRowIndex, int endColumnIndex, SLStyle style)
        {
            int r1 = Math.Min(startRowIndex, endRowIndex), r2 = Math.Max(startRowIndex, endRowIndex);
            int c1 = Math.Min(startColumnIndex, endColumnIndex), c2 = Math.Max(startColumnIndex, endColumnIndex);
            if (!isValid(r1, c1) || !isValid(r2, c2))
                return false;
            SLStyle copy = style.Clone();
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++)
                    _current.GetCell(r, c).Style = copy;
            return true;
        }

        /// <summary>The style of the column: cells of the column that have no style of their own take it.</summary>
        public bool SetColumnStyle(int columnIndex, SLStyle style)
        {
            if (!isValid(1, columnIndex))
                return false;
            _current.ColumnStyles[columnIndex] = style.Clone();
            return true;
        }

        /// <summary>Column width in characters.</summary>
        public bool SetColumnWidth(int columnIndex, double columnWidth)
        {
            if (!isValid(1, columnIndex) || columnWidth < 0 || columnWidth > 255)
                return false;
            _current.ColumnWidths[columnIndex] = columnWidth;
            return true;
        }

        /// <summary>Saves to the file the document was loaded from.</summary>
        public void Save()
        {
            if (_path == null)
                throw new InvalidOperationException("The document was not loaded from a file: use SaveAs.");
            SaveAs(_path);
        }

        public void SaveAs(string fileName)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
                StyleTable styles = new StyleTable();
                SharedStringTable sharedStrings = new SharedStringTable();
                Dictionary<string, int> stringIndex = new Dictionary<string, int>();

                uint sheetId = 1;
                foreach (SLWorksheet sheet in _sheets)
                {
                    WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    Worksheet worksheet = new Worksheet();

                    List<int> columns = sheet.ColumnWidths.Keys.Union(sheet.ColumnStyles.Keys).OrderBy(c => c).ToList();
                    if (columns.Count > 0)
                    {
                        Columns cols = new Columns();
                        foreach (int c in columns)
                        {
                            Column column = new Column { Min = (uint)c, Max = (uint)c };
                            if (sheet.ColumnWidths.TryGetValue(c, out double width))
                            {
                                column.Width = width;
                                column.CustomWidth = true;
                            }
                            else
                            {
                                column.Width = 9.140625;
                            }
                            if (sheet.ColumnStyles.TryGetValue(c, out SLStyle columnStyle))
                                column.Style = styles.IndexOf(columnStyle);
                            cols.Append(column);
                        }
                        worksheet.Append(cols);
                    }

                    SheetData sheetData = new SheetData();
                    foreach (var row in sheet.Cells.GroupBy(kv => kv.Key.Row))
                    {
                        Row xmlRow = new Row { RowIndex = (uint)row.Key };
                        foreach (var kv in row)
                        {
                            SLWorksheet.Cell cell = kv.Value;
                            SLStyle style = cell.Style;
                            if (style == null)
                                sheet.ColumnStyles.TryGetValue(kv.Key.Column, out style);
                            if (cell.Value == null && style == null)
                                continue;
                            Cell xmlCell = new Cell { CellReference = columnName(kv.Key.Column) + row.Key };
                            if (style != null)
                                xmlCell.StyleIndex = styles.IndexOf(style);
                            if (cell.Value is string text)
                            {
                                if (!stringIndex.TryGetValue(text, out int index))
                                {
                                    index = stringIndex.Count;
                                    stringIndex.Add(text, index);
                                    sharedStrings.AppendChild(new SharedStringItem(new Text(text) { Space = SpaceProcessingModeValues.Preserve }));
                                }
                                xmlCell.DataType = CellValues.SharedString;
                                xmlCell.CellValue = new CellValue(index.ToString(CultureInfo.InvariantCulture));
                            }
                            else if (cell.Value is bool flag)
                            {
                                xmlCell.DataType = CellValues.Boolean;
                                xmlCell.CellValue = new CellValue(flag ? "1" : "0");
                            }
                            else if (cell.Value is double number)
                            {
                                xmlCell.CellValue = new CellValue(number.ToString("R", CultureInfo.InvariantCulture));
                            }
                            xmlRow.Append(xmlCell);
                        }
                        if (xmlRow.HasChildren)
                            sheetData.Append(xmlRow);
                    }
                    worksheet.Append(sheetData);
                    worksheetPart.Worksheet = worksheet;

                    sheets.Append(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = sheetId++, Name = sheet.Name });
                }

                sharedStrings.Count = (uint)stringIndex.Count;
                sharedStrings.UniqueCount = (uint)stringIndex.Count;
                workbookPart.AddNewPart<SharedStringTablePart>().SharedStringTable = sharedStrings;
                workbookPart.AddNewPart<WorkbookStylesPart>().Stylesheet = styles.ToStylesheet();
                workbookPart.Workbook.Save();
            }
        }

        /// <summary>
        /// Empty in this stub: nothing stays open between calls, because the loading constructor
        /// and SaveAs each open and close the package inside the call; SpreadsheetLight's Dispose
        /// releases the workbook it holds in memory.
        /// </summary>
        public void Dispose()
        {
        }

        private bool setValue(int rowIndex, int columnIndex, object value)
        {
            if (!isValid(rowIndex, columnIndex))
                return false;
            _current.GetCell(rowIndex, columnIndex).Value = value;
            return true;
        }

        private SLWorksheet findSheet(string name)
        {
            // Sheet names compare without regard to case, as in the spreadsheet programs.
            return _sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static bool isValid(int rowIndex, int columnIndex)
        {
            return rowIndex >= 1 && rowIndex <= 1048576 && columnIndex >= 1 && columnIndex <= 16384;
        }

        private static string columnName(int columnIndex)
        {
            string name = string.Empty;
            for (int c = columnIndex; c > 0; c = (c - 1) / 26)
                name = (char)('A' + (c - 1) % 26) + name;
            return name;
        }

        private static (int, int) parseReference(string reference)
        {
            int col = 0, i = 0;
            for (; i < reference.Length && char.IsLetter(reference[i]); i++)
                col = col * 26 + (char.ToUpperInvariant(reference[i]) - 'A' + 1);
            return (int.Parse(reference.Substring(i), CultureInfo.InvariantCulture), col);
        }

        private static object readValue(Cell cell, SharedStringTable sharedStrings)
        {
            if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
                return cell.InlineString?.InnerText;
            if (cell.CellValue == null)
                return null;
            string text = cell.CellValue.Text;
            if (cell.DataType == null || cell.DataType.Value == CellValues.Number)
            {
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    return number;
                return text;
            }
            if (cell.DataType.Value == CellValues.SharedString)
                return sharedStrings?.Elements<SharedStringItem>().ElementAt(int.Parse(text, CultureInfo.InvariantCulture)).InnerText;
            if (cell.DataType.Value == CellValues.Boolean)
                return text == "1";
            return text;
        }
    }
}
