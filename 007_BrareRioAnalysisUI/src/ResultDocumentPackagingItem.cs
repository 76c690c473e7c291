using System;
using System.ComponentModel;

namespace BrareRio.Analysis.UI
{
    /// <summary>A result document offered for publishing.</summary>
    public class ResultDocumentPackagingItem : INotifyPropertyChanged
    {
        private bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Selected
        {
            get => _selected;
            set
            {
                if (value == _selected)
                    return;
                _selected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
            }
        }

        /// <summary>A document that is not there to publish cannot be selected.</summary>
        public bool IsNotSelectable { get; set; }

        /// <summary>The first and second grouping levels of the list.</summary>
        public string Category { get; set; } = string.Empty;

        public string Reference { get; set; } = string.Empty;

        public string Designation { get; set; } = string.Empty;

        /// <summary>Folder of the file, absolute or relative to the project home.</summary>
        public string SourcePath { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;

        public DateTime TsCreated { get; set; }
    }
}
