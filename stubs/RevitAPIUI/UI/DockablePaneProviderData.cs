// Stand-in for the Revit API (Autodesk.Revit.UI.DockablePaneProviderData): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    /// <summary>What a provider fills in: the pane's content and whether it shows at first.</summary>
    public class DockablePaneProviderData
    {
        // kept as object so the type loads where WPF does not (Mono)
        private object m_frameworkElement;

        public System.Windows.FrameworkElement FrameworkElement
        {
            get => (System.Windows.FrameworkElement)m_frameworkElement;
            set => m_frameworkElement = value;
        }

        public bool VisibleByDefault { get; set; } = true;
    }
}
