// Stand-in for the Revit API (Autodesk.Revit.DB.ExternalDefinition): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A definition read from a shared parameter file.</summary>
  public class ExternalDefinition : Definition
  {
    internal ExternalDefinition(string name, ForgeTypeId dataType, Guid guid, DefinitionGroup ownerGroup)
      : base(name, dataType)
    {
      GUID = guid;
      OwnerGroup = ownerGroup;
    }

    public Guid GUID { get; }
    public DefinitionGroup OwnerGroup { get; }
    public string Description { get; internal set; } = "";
    public bool Visible { get; internal set; } = true;
    public bool UserModifiable { get; internal set; } = true;
  }
}
