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

    public string ConvertToStableRepresentation(Document document) => Element.UniqueId + (GeometryObject == null ? "" : ":" + ElementReferenceType);
  }
}
