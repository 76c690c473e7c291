// Stand-in for the Revit API (Autodesk.Revit.DB.ReferenceIntersector): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// Casts rays against the faces of the target element's geometry: each triangle of each face
  /// the ray passes through gives a hit, ordered by distance.
  /// </summary>
  public class ReferenceIntersector
  {
    private readonly ElementId m_targetId;
    private readonly ElementFilter m_filter;
    private readonly View3D m_view;

    /// <summary>Casts against every element of the view's document that passes the filter.</summary>
    public ReferenceIntersector(ElementFilter filter, FindReferenceTarget targetType, View3D view3d)
    {
      m_targetId = ElementId.InvalidElementId;
      m_filter = filter;
      TargetType = targetType;
      m_view = view3d;
    }

    public ReferenceIntersector(ElementId targetElementId, FindReferenceTarget targetType, View3D view3d)
    {
      m_targetId = targetElementId;
      TargetType = targetType;
      m_view = view3d;
    }

    public FindReferenceTarget TargetType { get; set; }

    public IList<ReferenceWithContext> Find(XYZ origin, XYZ direction)
    {
      var hits = new List<ReferenceWithContext>();
      Document document = m_view?.Document;
      IEnumerable<Element> targets = document == null ? new Element[0]
        : m_filter != null ? new FilteredElementCollector(document).WherePasses(m_filter).ToElements()
        : new[] { document.GetElement(m_targetId) };
      XYZ d = direction.Normalize();
      foreach (Element element in targets)
      {
      GeometryElement geometry = element?.get_Geometry(new Options { ComputeReferences = true });
      if (geometry == null)
        continue;
      foreach (Face face in faces(geometry))
      {
        Mesh mesh = face.Triangulate();
        if (mesh == null)
          continue;
        for (int i = 0; i < mesh.NumTriangles; i++)
        {
          MeshTriangle t = mesh.get_Triangle(i);
          double? distance = rayHit(origin, d, t.get_Vertex(0), t.get_Vertex(1), t.get_Vertex(2));
          if (distance == null)
            continue;
          var reference = new Reference(element) { GlobalPoint = origin + d * distance.Value, ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE, GeometryObject = face };
          hits.Add(new ReferenceWithContext(reference, distance.Value));
          break;
        }
      }
      }
      return hits.OrderBy(h => h.Proximity).ToList();
    }

    public ReferenceWithContext FindNearest(XYZ origin, XYZ direction) => Find(origin, direction).FirstOrDefault();

    private static IEnumerable<Face> faces(GeometryElement geometry)
    {
      foreach (GeometryObject obj in geometry)
      {
        if (obj is Solid solid)
          foreach (Face f in solid.Faces)
            yield return f;
        else if (obj is GeometryInstance instance)
          foreach (Face f in faces(instance.GetInstanceGeometry()))
            yield return f;
      }
    }

    /// <summary>Möller–Trumbore: the distance along the ray to the triangle, or null.</summary>
    private static double? rayHit(XYZ o, XYZ d, XYZ a, XYZ b, XYZ c)
    {
      XYZ e1 = b - a, e2 = c - a;
      XYZ p = d.CrossProduct(e2);
      double det = e1.DotProduct(p);
      if (Math.Abs(det) < 1.0e-12)
        return null;
      XYZ s = o - a;
      double u = s.DotProduct(p) / det;
      if (u < -1.0e-9 || u > 1 + 1.0e-9)
        return null;
      XYZ q = s.CrossProduct(e1);
      double v = d.DotProduct(q) / det;
      if (v < -1.0e-9 || u + v > 1 + 1.0e-9)
        return null;
      double t = e2.DotProduct(q) / det;
      return t >= 0 ? t : (double?)null;
    }
  }
}
