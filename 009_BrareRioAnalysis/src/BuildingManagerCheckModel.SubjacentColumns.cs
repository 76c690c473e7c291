using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.Analysis
{
  /// <summary>
  /// The column chain search of the analytical check; written from its caller
  /// (CheckSubjacentColumns in BuildingManagerCheckModel.cs).
  /// </summary>
  public partial class BuildingManagerCheckModel
  {
    /// <summary>
    /// The chain of columns standing under each other, from the start column downwards: from the
    /// lower end of each column's analytical curve a ray is cast down in the 3D view, and the
    /// nearest structural column it hits within maxdist is the next one. Column ids are the
    /// physical elements'.
    /// </summary>
    private static List<ElementId> GetSubjacentColumns(View3D view3D, Document doc, ElementId start_column, double maxdist)
    {
      var result = new List<ElementId>();
      var elcatf = new ElementCategoryFilter(BuiltInCategory.OST_StructuralColumns);
      ElementId current = start_column;
      while (current != null && current != ElementId.InvalidElementId && !result.Contains(current))
      {
        result.Add(current);
        var revit_elem = doc.GetElement(current);
        var anlmodel = revit_elem as AnalyticalModelColumn ?? revit_elem?.GetAnalyticalModel();
        var curve = anlmodel?.GetCurve();
        if (curve == null)
          break;
        var endpoint_0 = curve.GetEndPoint(0);
        var endpoint_1 = curve.GetEndPoint(1);
        var lowpoint = (endpoint_0.Z < endpoint_1.Z) ? endpoint_0 : endpoint_1;

        var exclfilter = new ExclusionFilter(new ElementId[] { anlmodel.GetElementId(), anlmodel.Id });
        var refint = new ReferenceIntersector(new LogicalAndFilter(exclfilter, elcatf), FindReferenceTarget.Element, view3D);
        var context = refint.FindNearest(lowpoint, XYZ.BasisZ.Negate());
        if (context == null || context.Proximity >= maxdist)
          break;
        var hit = doc.GetElement(context.GetReference().ElementId);
        current = (hit as AnalyticalModel)?.GetElementId() ?? hit?.Id;
      }
      return result;
    }
  }
}
