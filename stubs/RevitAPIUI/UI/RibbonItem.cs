// Stand-in for the Revit API (Autodesk.Revit.UI.RibbonItem): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    /// <summary>An item on a ribbon panel (button, pulldown, combo box, combo box member).</summary>
    public abstract class RibbonItem
    {
        protected RibbonItem(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string ItemText { get; set; }

        public string ToolTip { get; set; }

        public string LongDescription { get; set; }

        // Kept as object, so the type loads where WPF is missing (Mono); only the accessors need WPF.
        internal object m_toolTipImage;

        public System.Windows.Media.ImageSource ToolTipImage
        {
            get => (System.Windows.Media.ImageSource)m_toolTipImage;
            set => m_toolTipImage = value;
        }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        private ContextualHelp m_contextualHelp;

        public void SetContextualHelp(ContextualHelp contextualHelp) => m_contextualHelp = contextualHelp;

    }
}
