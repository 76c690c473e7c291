// Stand-in for the Revit API (Autodesk.Revit.DB.SelectableInViewFilter): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
  /// <summary>Passes the elements (not types) the view shows, which the user can select there.</summary>
  public class SelectableInViewFilter : ElementSlowFilter
  {
    private readonly Document m_document;
    private readonly ElementId m_viewId;

    public SelectableInViewFilter(Document document, ElementId viewId) : this(document, viewId, false) { }
    public SelectableInViewFilter(Document document, ElementId viewId, bool inverted) : base(inverted)
    {
      m_document = document;
      m_viewId = viewId;
    }

    internal override bool Passes(Element element) =>
      m_document.GetElement(m_viewId) is View view && !(element is ElementType) && !(element is View) && view.ShowsElement(element);
  }
}
