// Stand-in for the Revit API (Autodesk.Revit.DB.ProjectLocation): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A named placement of the model in the shared coordinates.</summary>
  public class ProjectLocation : Element
  {
    /// <summary>Maps shared coordinates to the model's internal coordinates.</summary>
    public Transform Transform { get; set; } = Transform.Identity;
    public Transform GetTransform() => new Transform(Transform);
    public Transform GetTotalTransform() => new Transform(Transform);
  }
}
