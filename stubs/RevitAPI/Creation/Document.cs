// Stand-in for the Revit API (Autodesk.Revit.Creation.Document): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
  /// <summary>Creates elements in a project document.</summary>
  public class Document
  {
    private readonly Autodesk.Revit.DB.Document m_document;

    public Document(Autodesk.Revit.DB.Document document) { m_document = document; }

    /// <summary>A model line on the sketch plane.</summary>
    public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
    {
      m_document.CheckModifiable();
      var modelCurve = new ModelCurve(curve, sketchPlane) { Category = m_document.Settings.Categories.get_Item(BuiltInCategory.OST_Lines) };
      m_document.AddElement(modelCurve);
      return modelCurve;
    }
  }
}
