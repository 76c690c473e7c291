// Stand-in for the Revit API (Autodesk.Revit.UI.UIApplication): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        public UIDocument ActiveUIDocument
        {
            get => m_session.ActiveUIDocument;
            set => m_session.ActiveUIDocument = value;
        }

        /// <summary>No host window stands behind the stand-in.</summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        /// <summary>The extents of the host's main window on screen: the stand-in has no window, so an empty rectangle at the origin.</summary>
        public Autodesk.Revit.DB.Rectangle MainWindowExtents => new Autodesk.Revit.DB.Rectangle(0, 0, 0, 0);

        // The session, its ribbon and its events: the host sets them up and raises the events.
        // Every UIApplication made over the same Application shares them, as UI objects of one
        // running session do.

        private sealed class Session
        {
            public Session(Autodesk.Revit.ApplicationServices.Application application)
            {
                ControlledApplication = new Autodesk.Revit.ApplicationServices.ControlledApplication(application);
                // the host is a WPF application: pack:// URIs (the add-ins' resources) are known in its session
                _ = System.IO.Packaging.PackUriHelper.UriSchemePack;
            }

            public readonly Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication;
            public readonly System.Collections.Generic.List<string> Tabs = new System.Collections.Generic.List<string> { AddInsTabName };
            public readonly System.Collections.Generic.List<RibbonPanel> Panels = new System.Collections.Generic.List<RibbonPanel>();
            public UIDocument ActiveUIDocument;
            public readonly System.Collections.Generic.Dictionary<DockablePaneId, DockablePane> Panes = new System.Collections.Generic.Dictionary<DockablePaneId, DockablePane>();
            public EventHandler<Events.IdlingEventArgs> Idling;
            public EventHandler<Events.ViewActivatedEventArgs> ViewActivated;
            public EventHandler<Events.ApplicationClosingEventArgs> ApplicationClosing;
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Autodesk.Revit.ApplicationServices.Application, Session> s_sessions =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Autodesk.Revit.ApplicationServices.Application, Session>();

        private readonly Session m_session;

        public UIApplication()
            : this(new Autodesk.Revit.ApplicationServices.Application())
        {
        }

        public UIApplication(Autodesk.Revit.ApplicationServices.Application application)
        {
            Application = application ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("application");
            m_session = s_sessions.GetValue(application, a => new Session(a));
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication => m_session.ControlledApplication;

        /// <summary>The tab that panels made without a tab name go to.</summary>
        public const string AddInsTabName = "Add-Ins";

        /// <summary>The ribbon tabs in the order they were made; the host lists them.</summary>
        public System.Collections.Generic.IList<string> RibbonTabNames => m_session.Tabs.AsReadOnly();

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName) || m_session.Tabs.Contains(tabName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The tab name is empty or already in use: " + tabName);
            m_session.Tabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel(AddInsTabName, panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!m_session.Tabs.Contains(tabName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("There is no tab named " + tabName + ".");
            if (m_session.Panels.Exists(p => p.TabName == tabName && p.Name == panelName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The tab " + tabName + " already has a panel named " + panelName + ".");
            var panel = new RibbonPanel(tabName, panelName) { Owner = this };
            m_session.Panels.Add(panel);
            return panel;
        }

        public System.Collections.Generic.List<RibbonPanel> GetRibbonPanels() => GetRibbonPanels(AddInsTabName);

        public System.Collections.Generic.List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (!m_session.Tabs.Contains(tabName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("There is no tab named " + tabName + ".");
            return m_session.Panels.FindAll(p => p.TabName == tabName);
        }

        /// <summary>Registers a pane: the provider fills in its content at once.</summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (id == null || provider == null || m_session.Panes.ContainsKey(id))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The pane id is null, already registered, or has no provider.");
            var data = new DockablePaneProviderData();
            try
            {
                provider.SetupDockablePane(data);
            }
            catch (System.Exception e) when ((e is System.IO.FileNotFoundException || e is System.TypeLoadException) && e.Message.Contains("PresentationFramework"))
            {
                // where WPF is missing (Mono) the provider cannot make its content: the pane stays empty
            }
            m_session.Panes.Add(id, new DockablePane(id, title, data));
        }

        /// <summary>The registered panes in the order they were registered; the host lists them.</summary>
        public System.Collections.Generic.IEnumerable<DockablePane> DockablePanes => System.Linq.Enumerable.ToList(m_session.Panes.Values);

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            if (id == null || !m_session.Panes.TryGetValue(id, out DockablePane pane))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("No dockable pane is registered under this id.");
            return pane;
        }

        public event EventHandler<Events.IdlingEventArgs> Idling
        {
            add { m_session.Idling += value; }
            remove { m_session.Idling -= value; }
        }

        public event EventHandler<Events.ViewActivatedEventArgs> ViewActivated
        {
            add { m_session.ViewActivated += value; }
            remove { m_session.ViewActivated -= value; }
        }

        public event EventHandler<Events.ApplicationClosingEventArgs> ApplicationClosing
        {
            add { m_session.ApplicationClosing += value; }
            remove { m_session.ApplicationClosing -= value; }
        }

        public void RaiseIdling() => m_session.Idling?.Invoke(this, new Events.IdlingEventArgs());

        public void RaiseViewActivated(Events.ViewActivatedEventArgs e) => m_session.ViewActivated?.Invoke(this, e);

        public void RaiseApplicationClosing() => m_session.ApplicationClosing?.Invoke(this, new Events.ApplicationClosingEventArgs());
    }
}
