using System.Windows.Controls;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The design browser: a dockable pane listing the design topics and items of the current
    /// document's AnalysisDesignManager. This class registers and drives the pane; the page it
    /// shows (AnalysisDesignBrowserPage) is made when the host sets the pane up. Its fields and
    /// start-up members name no WPF type, so it loads where WPF is missing (Mono).
    /// </summary>
    public class AnalysisDesignBrowser : IDockablePaneProvider
    {
        private static AnalysisDesignBrowser _instance;

        public static AnalysisDesignBrowser Instance => _instance ?? (_instance = new AnalysisDesignBrowser());

        /// <summary>The AnalysisDesignBrowserPage of the pane, once the host has set the pane up.</summary>
        private object _page;

        private AnalysisDesignBrowser()
        {
        }

        /// <summary>Registers the pane at start-up; it is hidden until shown.</summary>
        public static void InitializeDesignBrowserPane(UIControlledApplication application)
        {
            application.RegisterDockablePane(AnalysisDesignBrowserOnOffCmd.PaneId, LocalResources.Instance.GetString("DESIGN_BROWSER_TITLE"), Instance);
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.VisibleByDefault = false;
            setPage(data);
        }

        private void setPage(DockablePaneProviderData data)
        {
            var page = new AnalysisDesignBrowserPage();
            _page = page;
            data.FrameworkElement = page;
            Initialize();
        }

        /// <summary>Binds the tree to the design topics of the current document.</summary>
        public void Initialize()
        {
            if (_page != null)
                bind();
        }

        private void bind()
        {
            ((AnalysisDesignBrowserPage)_page).DesignTree.ItemsSource = AnalysisDesignManager.Instance.DesignCabinet;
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

    /// <summary>The page of the design browser pane: the tree of design topics, items and their elements.</summary>
    public partial class AnalysisDesignBrowserPage : Page
    {
        public AnalysisDesignBrowserPage()
        {
            InitializeComponent();
        }
    }
}
