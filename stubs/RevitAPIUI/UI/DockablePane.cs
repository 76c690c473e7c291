// Stand-in for the Revit API (Autodesk.Revit.UI.DockablePane): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.UI
{
    /// <summary>A registered dockable pane: the stand-in keeps whether it is shown.</summary>
    public class DockablePane
    {
        internal DockablePane(DockablePaneId id, string title, DockablePaneProviderData data)
        {
            Id = id;
            Title = title;
            Data = data;
            m_shown = data.VisibleByDefault;
        }

        private bool m_shown;

        public DockablePaneId Id { get; }

        /// <summary>The title the pane was registered with.</summary>
        public string Title { get; }

        /// <summary>What the provider filled in at registration.</summary>
        public DockablePaneProviderData Data { get; }

        public bool IsShown() => m_shown;

        public void Show() => m_shown = true;

        public void Hide() => m_shown = false;
    }
}
