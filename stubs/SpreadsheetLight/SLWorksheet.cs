// Part of the SpreadsheetLight stand-in: one sheet of an SLDocument held in memory (not a type of the library's API).
using System.Collections.Generic;

namespace SpreadsheetLight
{
    internal class SLWorksheet
    {
        internal class Cell
        {
            /// <summary>string, double or bool; null for a cell that holds only a style.</summary>
            public object Value;
            public SLStyle Style;
        }

        public SLWorksheet(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>Cells by (row, column), both 1-based.</summary>
        public SortedDictionary<(int Row, int Column), Cell> Cells { get; } = new SortedDictionary<(int Row, int Column), Cell>();

        public SortedDictionary<int, double> ColumnWidths { get; } = new SortedDictionary<int, double>();

        public SortedDictionary<int, SLStyle> ColumnStyles { get; } = new SortedDictionary<int, SLStyle>();

        public Cell GetCell(int row, int column)
        {
            if (!Cells.TryGetValue((row, column), out Cell cell))
            {
                cell = new Cell();
                Cells.Add((row, column), cell);
            }
            return cell;
        }
    }
}
