// Stand-in for the Revit API (Autodesk.Revit.UI.PreviewControl): not Revit's code, written from the add-ins' calls.
using System;
using System.Windows.Controls;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
  /// <summary>A WPF control that shows a view of a document; the stand-in draws nothing.</summary>
  public class PreviewControl : UserControl, IDisposable
  {
    public PreviewControl(Document document, ElementId viewId) { UIView = new UIView(viewId); }

    /// <summary>The view window the control shows.</summary>
    public UIView UIView { get; }

    public void Dispose() { }
  }
}
