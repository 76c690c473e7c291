// Stand-in for the Revit API (Autodesk.Revit.DB.InternalDefinition): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A parameter definition held by a document (built-in or bound).</summary>
  public class InternalDefinition : Definition
  {
    private static int s_nextId = 100000;
    private readonly StorageType m_storageType;

    public InternalDefinition(string name, StorageType storageType, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
      : base(name, new ForgeTypeId())
    {
      m_storageType = storageType;
      BuiltInParameter = builtInParameter;
      Id = builtInParameter != BuiltInParameter.INVALID ? new ElementId(builtInParameter) : new ElementId(s_nextId++);
    }

    /// <summary>The document's copy of a shared (external) definition; the binding map gives it its element's id.</summary>
    internal InternalDefinition(ExternalDefinition external)
      : base(external.Name, external.GetDataType())
    {
      m_storageType = external.StorageType;
      BuiltInParameter = BuiltInParameter.INVALID;
      SharedGuid = external.GUID;
      ParameterGroup = external.ParameterGroup;
    }

    public BuiltInParameter BuiltInParameter { get; }
    public ElementId Id { get; internal set; }
    public bool IsValidObject { get; internal set; } = true;
    internal Guid? SharedGuid { get; }
    public override StorageType StorageType => m_storageType;
  }
}
