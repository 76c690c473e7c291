/*
 * Holds SQL statements and the result types for the import dialog. SelectedStatement reads and
 * writes the entry of Statements at SelectedResultIndex. Setting the index raises PropertyChanged
 * for SelectedStatement, so bound controls re-read the statement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrareRio.Analysis
{
    public class ImportSqlDlgData : INotifyPropertyChanged
    {
        public List<String> ResultTypes { get; set; } = new List<String>();

        public List<String> Statements { get; set; } = new List<String>();

        private Int32 _selectedResultIndex;
        public Int32 SelectedResultIndex
        {
            get => _selectedResultIndex;
            set
            {
                _selectedResultIndex = value;
                NotifyPropertyChanged(nameof(this.SelectedStatement));
            }
        }

        public String SelectedStatement
        {
            // An index outside Statements throws ArgumentOutOfRangeException; for example, index 0
            // with an empty list throws.
            get => Statements[_selectedResultIndex];
            set => Statements[_selectedResultIndex] = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
