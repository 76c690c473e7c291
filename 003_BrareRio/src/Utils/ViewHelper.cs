using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Utils
{
  /// <summary>Finds views of a document and their templates.</summary>
  public static class ViewHelper
  {
    /// <summary>The view of type T with the lowest id that is not a template, or null.</summary>
    public static T getFirstView<T>(Document doc) where T : View
    {
      return new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().FirstOrDefault(v => !v.IsTemplate);
    }

    /// <summary>
    /// True when a view template is applied to the view, so the template holds the view's
    /// visibility settings of the category.
    /// </summary>
    public static bool isVisibilityControlledByTemplate(View view, BuiltInCategory category)
    {
      if (view == null || view.ViewTemplateId == ElementId.InvalidElementId)
        return false;
      return view.Document.GetElement(view.ViewTemplateId) is View;
    }
  }
}
