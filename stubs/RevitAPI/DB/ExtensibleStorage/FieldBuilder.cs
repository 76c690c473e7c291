// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage.FieldBuilder): not Revit's code, written from the add-ins' calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  public class FieldBuilder
  {
    internal FieldBuilder(string name, ContainerType containerType, Type valueType, Type keyType)
    {
      Name = name;
      ContainerType = containerType;
      ValueType = valueType;
      KeyType = keyType;
    }

    internal string Name { get; }
    internal ContainerType ContainerType { get; }
    internal Type ValueType { get; }
    internal Type KeyType { get; }
    internal string Documentation { get; private set; } = "";
    internal Guid SubSchemaGuid { get; private set; } = Guid.Empty;
    internal ForgeTypeId Spec { get; private set; }

    public FieldBuilder SetDocumentation(string documentation) { Documentation = documentation; return this; }
    public FieldBuilder SetSubSchemaGUID(Guid guid) { SubSchemaGuid = guid; return this; }
    public FieldBuilder SetSpec(ForgeTypeId spec) { Spec = spec; return this; }
  }
}
