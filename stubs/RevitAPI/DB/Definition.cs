// Stand-in for the Revit API (Autodesk.Revit.DB.Definition): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>Name and data type of a parameter.</summary>
  public abstract class Definition
  {
    protected Definition(string name, ForgeTypeId dataType)
    {
      Name = name;
      DataType = dataType ?? new ForgeTypeId();
    }

    public string Name { get; internal set; }
    internal ForgeTypeId DataType { get; }
    public BuiltInParameterGroup ParameterGroup { get; set; } = BuiltInParameterGroup.INVALID;
    public ForgeTypeId GetDataType() => DataType;

    /// <summary>How values of this data type are stored.</summary>
    public virtual StorageType StorageType => StorageTypeOf(DataType);

    internal static StorageType StorageTypeOf(ForgeTypeId dataType)
    {
      string id = dataType?.TypeId ?? string.Empty;
      if (id.StartsWith("spec:string") || id.Length == 0)
        return StorageType.String;
      if (id.StartsWith("spec:int") || id.StartsWith("spec:bool"))
        return StorageType.Integer;
      if (id.StartsWith("spec:reference"))
        return StorageType.ElementId;
      return StorageType.Double;
    }
  }
}
