/*
 * Holds the failure items in a collection that raises change notifications on add and remove.
 */
using System.Collections.ObjectModel;

namespace BrareRio.Revit.Supplements
{
    public class FailureReportData
    {
        public ObservableCollection<FailureItem> FailureData { get; set; }
            = new ObservableCollection<FailureItem>();
    }
}
