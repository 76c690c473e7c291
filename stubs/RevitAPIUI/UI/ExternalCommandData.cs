// Stand-in for the Revit API (Autodesk.Revit.UI.ExternalCommandData): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>What the host hands a command it runs: the session and the active view.</summary>
    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; set; }

        public IDictionary<string, string> JournalData { get; set; } = new Dictionary<string, string>();

        public View View => Application?.ActiveUIDocument?.ActiveView;
    }
}
