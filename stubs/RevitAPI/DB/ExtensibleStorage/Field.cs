// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage.Field): not Revit's code, written from the add-ins' calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  /// <summary>A named field of a schema: simple value, array or map.</summary>
  public class Field
  {
    internal Field(Schema schema, string name, ContainerType containerType, Type valueType, Type keyType, Guid subSchemaGuid, string documentation, ForgeTypeId spec)
    {
      Schema = schema;
      FieldName = name;
      ContainerType = containerType;
      ValueType = valueType;
      KeyType = keyType;
      SubSchemaGUID = subSchemaGuid;
      Documentation = documentation;
      Spec = spec ?? new ForgeTypeId();
    }

    public Schema Schema { get; }
    public string FieldName { get; }
    public ContainerType ContainerType { get; }
    public Type ValueType { get; }
    public Type KeyType { get; }
    public Guid SubSchemaGUID { get; }
    public string Documentation { get; }
    internal ForgeTypeId Spec { get; }
    public bool IsValidObject => true;
  }
}
