// Stand-in for the Revit API (Autodesk.Revit.Creation.Document): not Revit's code, written from the add-ins' calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
  /// <summary>Creates elements in a project document.</summary>
  public class Document
  {
    private readonly Autodesk.Revit.DB.Document m_document;

    public Document(Autodesk.Revit.DB.Document document) { m_document = document; }

    /// <summary>A detail line in the view.</summary>
    public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
    {
      m_document.CheckModifiable();
      var detailCurve = new DetailCurve(view, geometryCurve) { Category = m_document.Settings.Categories.get_Item(BuiltInCategory.OST_Lines) };
      m_document.AddElement(detailCurve);
      return detailCurve;
    }

    /// <summary>A dimension in the view along the line between the references, of the document's default type.</summary>
    public Dimension NewDimension(View view, Line line, ReferenceArray references) => NewDimension(view, line, references, null);

    public Dimension NewDimension(View view, Line line, ReferenceArray references, DimensionType dimensionType)
    {
      m_document.CheckModifiable();
      var dimension = new Dimension { OwnerViewId = view.Id, Curve = line, References = references, DimensionType = dimensionType, TypeId = dimensionType?.Id ?? ElementId.InvalidElementId };
      m_document.AddElement(dimension);
      return dimension;
    }

    /// <summary>A model line on the sketch plane.</summary>
    public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
    {
      m_document.CheckModifiable();
      var modelCurve = new ModelCurve(curve, sketchPlane) { Category = m_document.Settings.Categories.get_Item(BuiltInCategory.OST_Lines) };
      m_document.AddElement(modelCurve);
      modelCurve.GeometryObjects.Add(curve);
      return modelCurve;
    }

    /// <summary>A point support at the point the reference gives, hosted by the referenced analytical model.</summary>
    public Autodesk.Revit.DB.Structure.BoundaryConditions NewPointBoundaryConditions(Reference reference,
      Autodesk.Revit.DB.Structure.TranslationRotationValue X_Translation, double X_TranslationSpringModulus,
      Autodesk.Revit.DB.Structure.TranslationRotationValue Y_Translation, double Y_TranslationSpringModulus,
      Autodesk.Revit.DB.Structure.TranslationRotationValue Z_Translation, double Z_TranslationSpringModulus,
      Autodesk.Revit.DB.Structure.TranslationRotationValue X_Rotation, double X_RotationSpringModulus,
      Autodesk.Revit.DB.Structure.TranslationRotationValue Y_Rotation, double Y_RotationSpringModulus,
      Autodesk.Revit.DB.Structure.TranslationRotationValue Z_Rotation, double Z_RotationSpringModulus)
    {
      m_document.CheckModifiable();
      var bc = new Autodesk.Revit.DB.Structure.BoundaryConditions
      {
        HostElementId = reference.ElementId,
        Point = reference.GlobalPoint,
        BoundaryConditionsType = Autodesk.Revit.DB.Structure.BoundaryConditionsType.Point
      };
      m_document.AddElement(bc);
      return bc;
    }

    /// <summary>A line support along the curve the reference gives, hosted by the referenced analytical model.</summary>
    public Autodesk.Revit.DB.Structure.BoundaryConditions NewLineBoundaryConditions(Reference reference,
      Autodesk.Revit.DB.Structure.TranslationRotationValue X_Translation, double X_TranslationSpringModulus,
      Autodesk.Revit.DB.Structure.TranslationRotationValue Y_Translation, double Y_TranslationSpringModulus,
      Autodesk.Revit.DB.Structure.TranslationRotationValue Z_Translation, double Z_TranslationSpringModulus,
      Autodesk.Revit.DB.Structure.TranslationRotationValue X_Rotation, double X_RotationSpringModulus)
    {
      m_document.CheckModifiable();
      var bc = new Autodesk.Revit.DB.Structure.BoundaryConditions
      {
        HostElementId = reference.ElementId,
        Curve = reference.GeometryObject as Curve,
        BoundaryConditionsType = Autodesk.Revit.DB.Structure.BoundaryConditionsType.Line
      };
      m_document.AddElement(bc);
      return bc;
    }
  }
}
