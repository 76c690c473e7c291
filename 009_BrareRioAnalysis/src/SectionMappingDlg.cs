/*
 * Holds the data passed between the section mapping command and its dialog. Each item has one
 * section key, its Revit-side details and editable start and end section numbers, and the dialog
 * data adds the flags, the faulty-section table, the database and the item lists. Items raise
 * change notifications for their bitmap and section numbers so a bound view can refresh.
 */
using System.Collections.Generic;
using System.Drawing;

namespace BrareRio.Analysis
{
    public class SectionMappingItem : System.ComponentModel.INotifyPropertyChanged
    {
        public Autodesk.Revit.DB.ElementId RevitSectionId { get; set; }

        public Autodesk.Revit.DB.ElementId RevitMaterialId { get; set; }

        public string RevitDocumentName { get; set; } = string.Empty;
        public string RevitSectionName { get; set; } = string.Empty;
        public string SectionKey { get; set; } = string.Empty;

        private Bitmap _revitSectionBitmap;
        public Bitmap RevitSectionBitmap
        {
            get => _revitSectionBitmap;
            // Setters return early when the value is unchanged, so PropertyChanged fires only on
            // real changes; the id, name and key properties raise no notification.
            set { if (value == _revitSectionBitmap) return; else _revitSectionBitmap = value; NotifyPropertyChanged(); }
        }

        private int _brarerioSectionNumberStart;
        public int BrarerioSectionNumberStart
        {
            get => _brarerioSectionNumberStart;
            set { if (value == _brarerioSectionNumberStart) return; else _brarerioSectionNumberStart = value; NotifyPropertyChanged(); }
        }

        private int _brarerioSectionNumberEnd;
        public int BrarerioSectionNumberEnd
        {
            get => _brarerioSectionNumberEnd;
            set { if (value == _brarerioSectionNumberEnd) return; else _brarerioSectionNumberEnd = value; NotifyPropertyChanged(); }
        }

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, for example
        /// BrarerioSectionNumberStart.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") { PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
    }

    public class SectionMappingDialogData
    {
        /// <summary>
        /// Maps an element number to its failure message; it stays null unless the command finds
        /// mapping failures.
        /// </summary>
        public Dictionary<int, string> FaultySections;

        public bool ResetMapping { get; set; } = false;
        /// <summary>
        /// Set when committing the initial mapping fails; the command then does not save the
        /// dialog's edits.
        /// </summary>
        public bool IsLocked { get; set; } = false;

        public BrareRio.DB.ICdb Cdb { get; set; }
        public List<SectionMappingItem> Sections { get; set; } = new List<SectionMappingItem>();
        public List<SectionMappingItem> DesignElementSections { get; set; }  = new List<SectionMappingItem>();
    }
}
