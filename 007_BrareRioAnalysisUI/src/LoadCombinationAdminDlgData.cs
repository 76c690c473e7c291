using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// What LoadCombinationAdminDlg shows and edits: the combinations, the load cases they can be
    /// made of ("G(1)" ...) and the names of other Revit combinations a new name must not take.
    /// Written from its callers (the dialog and LoadCombinationAdminCmd).
    /// </summary>
    public class LoadCombinationAdminDlgData
    {
        public ObservableCollection<DesignCombination> LoadCombinations { get; } = new ObservableCollection<DesignCombination>();
        public List<string> LoadCaseStock { get; set; } = new List<string>();
        public List<string> OtherLoadCombinationNames { get; set; }
    }
}
