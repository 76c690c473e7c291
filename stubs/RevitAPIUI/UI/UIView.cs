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

        /// <summary>Nothing is on screen: an empty rectangle.</summary>
        public Rectangle GetWindowRectangle() => new Rectangle(0, 0, 0, 0);

        /// <summary>Nothing is on screen: the two corners are the origin.</summary>
        public System.Collections.Generic.IList<XYZ> GetZoomCorners() => new System.Collections.Generic.List<XYZ> { XYZ.Zero, XYZ.Zero };

        /// <summary>Nothing is on screen to zoom.</summary>
        public void ZoomToFit()
        {
        }
    }
}
