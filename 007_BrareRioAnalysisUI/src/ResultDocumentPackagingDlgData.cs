using System.Collections.ObjectModel;

namespace BrareRio.Analysis.UI
{
    public class ResultDocumentPackagingDlgData
    {
        /// <summary>The documents the dialog offers.</summary>
        public ObservableCollection<ResultDocumentPackagingItem> Supply { get; } = new ObservableCollection<ResultDocumentPackagingItem>();
    }
}
