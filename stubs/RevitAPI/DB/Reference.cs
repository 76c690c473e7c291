// Stand-in for the Revit API (Autodesk.Revit.DB.Reference): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Points at an element (or a piece of its geometry) of a document.</summary>
  public class Reference
  {
    public Reference(Element element)
    {
      ElementId = element.Id;
      Element = element;
    }

    internal Element Element { get; }
    public ElementId ElementId { get; }
    public ElementId LinkedElementId { get; set; } = ElementId.InvalidElementId;
    public ElementReferenceType ElementReferenceType { get; set; } = ElementReferenceType.REFERENCE_TYPE_NONE;
    public XYZ GlobalPoint { get; set; }
    public UV UVPoint { get; set; }

    /// <summary>The geometry object the reference points at, if any.</summary>
    internal GeometryObject GeometryObject { get; set; }

    /// <summary>The element's unique id; an edge adds its number in the element and LINEAR, other geometry its reference type.</summary>
    public string ConvertToStableRepresentation(Document document) =>
      Element.UniqueId + (GeometryObject is Edge edge ? ":" + edgeNumber(edge) + ":LINEAR" : GeometryObject == null ? "" : ":" + ElementReferenceType);

    /// <summary>Where the edge (either way round) first comes among the edges of the faces of the element's solids.</summary>
    private int edgeNumber(Edge edge)
    {
      XYZ a = edge.AsCurve().GetEndPoint(0), b = edge.AsCurve().GetEndPoint(1);
      return Element.GeometryObjects.OfType<Solid>().SelectMany(s => s.Faces.Cast<Face>()).SelectMany(f => f.EdgeLoops.SelectMany(l => l)).Select(e => e.AsCurve()).ToList()
        .FindIndex(c => c.GetEndPoint(0).IsAlmostEqualTo(a) && c.GetEndPoint(1).IsAlmostEqualTo(b) || c.GetEndPoint(0).IsAlmostEqualTo(b) && c.GetEndPoint(1).IsAlmostEqualTo(a));
    }

    /// <summary>The reference to the element a stable representation names (the stand-in keeps no geometry in it); null when the document has no such element.</summary>
    public static Reference ParseFromStableRepresentation(Document document, string representation)
    {
      if (document == null || string.IsNullOrEmpty(representation))
        throw new Autodesk.Revit.Exceptions.ArgumentException("A document and a representation are needed.");
      Element element = document.GetElement(representation.Split(':')[0]);
      return element == null ? null : new Reference(element);
    }
  }
}
