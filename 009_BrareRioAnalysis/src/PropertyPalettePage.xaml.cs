using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis.Properties;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The structural properties palette: a dockable pane that shows the structural properties
    /// of the selected elements in the StructuralDlg* control of their kind. This class registers
    /// and drives the pane; the page it shows (PropertyPalettePageView) is made when the host sets
    /// the pane up. Its fields and start-up members name no WPF type, so it loads where WPF is
    /// missing (Mono).
    /// </summary>
    public class PropertyPalettePage : IDockablePaneProvider
    {
        public static readonly DockablePaneId PaneId = new DockablePaneId(new Guid("4e8a2b71-3c5f-4d0a-8f6e-91b7c2d4a3e5"));

        private static PropertyPalettePage _instance;

        public static PropertyPalettePage Instance => _instance ?? (_instance = new PropertyPalettePage());

        private List<ElementId> _shownSelection = new List<ElementId>();

        /// <summary>The PropertyPalettePageView of the pane, once the host has set the pane up.</summary>
        private object _view;

        private PropertyPalettePage()
        {
        }

        /// <summary>Registers the pane at start-up; while it is shown it follows the selection.</summary>
        public static void InitializeStructuralPalettePane(UIControlledApplication application)
        {
            application.RegisterDockablePane(PaneId, LocalResources.Instance.GetString("STRUCTURAL_PROPERTIES_TITLE"), Instance);
            application.Idling += (sender, e) => Instance.followSelection(sender as UIApplication);
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.VisibleByDefault = false;
            setView(data);
        }

        private void setView(DockablePaneProviderData data)
        {
            var view = new PropertyPalettePageView();
            _view = view;
            data.FrameworkElement = view;
        }

        public bool IsShown(UIApplication app)
        {
            return app.GetDockablePane(PaneId).IsShown();
        }

        public void Hide()
        {
            UIApplication app = BrareRio.Application.Instance.RevitUIApplication;
            if (app == null)
                return;
            app.GetDockablePane(PaneId).Hide();
            RevitRibbonHelper.setStructuralPropertiesButtonHooked(false, app);
        }

        private void followSelection(UIApplication app)
        {
            UIDocument uidoc = app?.ActiveUIDocument;
            if (uidoc == null || !IsShown(app))
                return;
            List<ElementId> selection = uidoc.Selection.GetElementIds().ToList();
            if (selection.SequenceEqual(_shownSelection))
                return;
            _shownSelection = selection;
            setData(StructuralElementViewModelBase.Create(uidoc.Document, selection));
        }

        /// <summary>Shows the view model in the control of its kind; null empties the pane.</summary>
        private void setData(StructuralElementViewModelBase viewModel)
        {
            ContentControl ContentHost = ((PropertyPalettePageView)_view).ContentHost;
            switch (viewModel)
            {
                case null:
                    ContentHost.Content = null;
                    break;
                case StructuralAreaViewModel area:
                    StructuralDlgArea areaDlg = new StructuralDlgArea();
                    areaDlg.setData(area);
                    ContentHost.Content = areaDlg;
                    break;
                case StructuralLoadViewModel load:
                    StructuralDlgLoad loadDlg = new StructuralDlgLoad();
                    loadDlg.setData(load);
                    ContentHost.Content = loadDlg;
                    break;
                case StructuralResultCutLineViewModel cutLine:
                    StructuralDlgResultCutLine cutLineDlg = new StructuralDlgResultCutLine();
                    cutLineDlg.setData(cutLine);
                    ContentHost.Content = cutLineDlg;
                    break;
                default:
                    StructuralDlgBase baseDlg = new StructuralDlgBase();
                    baseDlg.setData(viewModel);
                    ContentHost.Content = baseDlg;
                    break;
            }
        }
    }

    /// <summary>The page of the structural properties pane: it hosts the StructuralDlg* control of the selection.</summary>
    public partial class PropertyPalettePageView : Page
    {
        public PropertyPalettePageView()
        {
            InitializeComponent();
        }
    }
}
