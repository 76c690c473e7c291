// Stand-in for the Revit API (Autodesk.Revit.DB.FamilyInstance): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A placed family type: its position and orientation.</summary>
  public class FamilyInstance : Element
  {
    public FamilySymbol Symbol { get; set; }
    /// <summary>Whether the instance is a swept (framing) profile; set by whoever builds it.</summary>
    public bool SweptProfile { get; set; }
    public bool HasSweptProfile() => SweptProfile;
    public Element Host { get; set; }
    public Transform Transform { get; set; } = Transform.Identity;
    public Transform GetTransform() => new Transform(Transform);
    public Transform GetTotalTransform() => new Transform(Transform);
    public XYZ HandOrientation => Transform.BasisX;
    public XYZ FacingOrientation => Transform.BasisY;
    public bool HandFlipped { get; set; }
    public bool FacingFlipped { get; set; }
    public bool Mirrored { get; set; }
    public Structure.StructuralType StructuralType { get; set; } = Structure.StructuralType.NonStructural;

    /// <summary>The family's geometry before the instance's cuts and joins: the stand-in keeps no other.</summary>
    public GeometryElement GetOriginalGeometry(Options options) => get_Geometry(options);
    /// <summary>The stand-in's way to give the instance nested (shared) instances.</summary>
    public List<ElementId> SubComponentIds { get; } = new List<ElementId>();
    public ICollection<ElementId> GetSubComponentIds() => new List<ElementId>(SubComponentIds);
  }
}
