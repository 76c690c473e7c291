// Stand-in for the Revit API (Autodesk.Revit.UI.UIDocument): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public UIApplication Application { get; set; } = new UIApplication();

        private View m_activeView;

        /// <summary>The view on screen: set here, else the document's active view.</summary>
        public View ActiveView
        {
            get => m_activeView ?? Document?.ActiveView;
            set => m_activeView = value;
        }

        public View ActiveGraphicalView => ActiveView;

        /// <summary>Nothing is on screen to redraw.</summary>
        public void RefreshActiveView()
        {
        }

        /// <summary>The open view windows: the one of the active view, if any.</summary>
        public System.Collections.Generic.IList<UIView> GetOpenUIViews()
        {
            var views = new System.Collections.Generic.List<UIView>();
            if (ActiveView != null)
                views.Add(new UIView(ActiveView.Id));
            return views;
        }

        /// <summary>The selection of this document's window.</summary>
        public Autodesk.Revit.UI.Selection.Selection Selection { get; } = new Autodesk.Revit.UI.Selection.Selection();
    }
}
