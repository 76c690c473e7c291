// Stand-in for the Revit API (Autodesk.Revit.UI.ContextualHelp): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    /// <summary>The help a ribbon item points to.</summary>
    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpType = helpType;
            HelpPath = helpPath;
        }

        public ContextualHelpType HelpType { get; set; }

        public string HelpPath { get; set; }

        public string HelpTopicUrl { get; set; }

        /// <summary>Nothing is shown in the stand-in: the help target is written to the console.</summary>
        public void Launch() => System.Console.WriteLine("Help: " + HelpType + " " + HelpPath);
    }
}
