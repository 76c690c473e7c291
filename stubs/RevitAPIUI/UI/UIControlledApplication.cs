// Stand-in for the Revit API (Autodesk.Revit.UI.UIControlledApplication): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// What an application add-in gets at start-up: it makes its ribbon tabs and panels here; they
    /// are kept in the session's UIApplication, where the host lists them.
    /// </summary>
    public class UIControlledApplication
    {
        private readonly UIApplication m_uiApplication;

        public UIControlledApplication(UIApplication uiApplication)
        {
            m_uiApplication = uiApplication;
        }

        public ControlledApplication ControlledApplication => m_uiApplication.ControlledApplication;

        public AddInId ActiveAddInId { get; set; }

        public IntPtr MainWindowHandle => m_uiApplication.MainWindowHandle;

        public void CreateRibbonTab(string tabName) => m_uiApplication.CreateRibbonTab(tabName);

        public RibbonPanel CreateRibbonPanel(string panelName) => m_uiApplication.CreateRibbonPanel(panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => m_uiApplication.CreateRibbonPanel(tabName, panelName);

        public List<RibbonPanel> GetRibbonPanels() => m_uiApplication.GetRibbonPanels();

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) => m_uiApplication.RegisterDockablePane(id, title, provider);

        public List<RibbonPanel> GetRibbonPanels(string tabName) => m_uiApplication.GetRibbonPanels(tabName);

        public event EventHandler<Events.IdlingEventArgs> Idling
        {
            add { m_uiApplication.Idling += value; }
            remove { m_uiApplication.Idling -= value; }
        }

        public event EventHandler<Events.ViewActivatedEventArgs> ViewActivated
        {
            add { m_uiApplication.ViewActivated += value; }
            remove { m_uiApplication.ViewActivated -= value; }
        }

        public event EventHandler<Events.ApplicationClosingEventArgs> ApplicationClosing
        {
            add { m_uiApplication.ApplicationClosing += value; }
            remove { m_uiApplication.ApplicationClosing -= value; }
        }
    }
}
