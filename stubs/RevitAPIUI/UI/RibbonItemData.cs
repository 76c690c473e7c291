// Stand-in for the Revit API (Autodesk.Revit.UI.RibbonItemData): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    /// <summary>The description of a ribbon item before the panel makes it.</summary>
    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Text { get; set; }

        public string ToolTip { get; set; }

        public string LongDescription { get; set; }

        // Kept as object, so the type loads where WPF is missing (Mono); only the accessors need WPF.
        internal object m_toolTipImage;

        public System.Windows.Media.ImageSource ToolTipImage
        {
            get => (System.Windows.Media.ImageSource)m_toolTipImage;
            set => m_toolTipImage = value;
        }

        private ContextualHelp m_contextualHelp;

        public void SetContextualHelp(ContextualHelp contextualHelp) => m_contextualHelp = contextualHelp;

        internal abstract RibbonItem CreateItem();

        internal T Fill<T>(T item) where T : RibbonItem
        {
            item.ItemText = Text ?? Name;
            item.ToolTip = ToolTip;
            item.LongDescription = LongDescription;
            item.m_toolTipImage = m_toolTipImage;
            if (m_contextualHelp != null)
                item.SetContextualHelp(m_contextualHelp);
            return item;
        }
    }
}
