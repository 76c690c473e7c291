// Stand-in for the Revit API (Autodesk.Revit.UI.UIView): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>The window of an open view.</summary>
    public class UIView
    {
        public UIView(ElementId viewId)
        {
            ViewId = viewId;
        }

        public ElementId ViewId { get; }

        /// <summary>Nothing is on screen to zoom.</summary>
        public void ZoomToFit()
        {
        }
    }
}
