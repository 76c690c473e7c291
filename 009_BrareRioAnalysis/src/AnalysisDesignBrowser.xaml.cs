using System.Windows.Controls;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The design browser: a dockable pane listing the design topics and items of the current
    /// document's AnalysisDesignManager.
    /// </summary>
    public partial class AnalysisDesignBrowser : Page, IDockablePaneProvider
    {
        private static AnalysisDesignBrowser _instance;

        public static AnalysisDesignBrowser Instance => _instance ?? (_instance = new AnalysisDesignBrowser());

        private AnalysisDesignBrowser()
        {
            InitializeComponent();
        }

        /// <summary>Registers the pane at start-up; it is hidden until shown.</summary>
        public static void InitializeDesignBrowserPane(UIControlledApplication application)
        {
            application.RegisterDockablePane(AnalysisDesignBrowserOnOffCmd.PaneId, LocalResources.Instance.GetString("DESIGN_BROWSER_TITLE"), Instance);
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.VisibleByDefault = false;
        }

        /// <summary>Binds the tree to the design topics of the current document.</summary>
        public void Initialize()
        {
            DesignTree.ItemsSource = AnalysisDesignManager.Instance.DesignCabinet;
        }

        public void Show()
        {
            UIApplication app = BrareRio.Application.Instance.RevitUIApplication;
            if (app == null)
                return;
            Initialize();
            app.GetDockablePane(AnalysisDesignBrowserOnOffCmd.PaneId).Show();
            RevitRibbonHelper.setDesignBrowserButtonHooked(true, app);
        }
    }
}
