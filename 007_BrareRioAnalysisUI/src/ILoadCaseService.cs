using System.Collections.Generic;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// What the load case dialogs (combination editor, load case explorer) ask of the model: mark
    /// the loads of the chosen load cases. Written from its implementation, LoadCaseMarker.
    /// </summary>
    public interface ILoadCaseService
    {
        void SignalLoadCasesSelected(IEnumerable<string> lc_names);
        void FilterLoadCases(IEnumerable<string> lc_names);
        void FilterLoadCategory(string category);
        void ExposeElements(IEnumerable<string> uniqueIds);
        void SaveLastState(bool yesno);
    }
}
