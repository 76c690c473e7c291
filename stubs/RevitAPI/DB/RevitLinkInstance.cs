// Stand-in for the Revit API (Autodesk.Revit.DB.RevitLinkInstance): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>An instance of a linked model in the host model.</summary>
  public class RevitLinkInstance : Element
  {
    public Document LinkDocument { get; set; }
    public Document GetLinkDocument() => LinkDocument;
    public Transform Transform { get; set; } = Transform.Identity;
    public Transform GetTransform() => Transform;
    public Transform GetTotalTransform() => Transform;
  }
}
