// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage.SchemaBuilder): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  public class SchemaBuilder
  {
    private readonly Guid m_guid;
    private readonly List<FieldBuilder> m_fields = new List<FieldBuilder>();
    private string m_name;
    private string m_vendorId;
    private string m_documentation = "";
    private Guid m_applicationGuid = Guid.Empty;
    private AccessLevel m_readAccess = AccessLevel.Public;
    private AccessLevel m_writeAccess = AccessLevel.Vendor;

    public SchemaBuilder(Guid guid) { m_guid = guid; }

    /// <summary>
    /// Only the name is checked, so this stub accepts a schema without a vendor ID even with the
    /// default Vendor write access, which in Revit needs a vendor ID.
    /// </summary>
    public bool Ready() => !string.IsNullOrEmpty(m_name);
    public SchemaBuilder SetSchemaName(string name) { m_name = name; return this; }
    public SchemaBuilder SetVendorId(string vendorId) { m_vendorId = vendorId; return this; }
    public SchemaBuilder SetDocumentation(string documentation) { m_documentation = documentation; return this; }
    public SchemaBuilder SetReadAccessLevel(AccessLevel level) { m_readAccess = level; return this; }
    public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { m_writeAccess = level; return this; }
    public bool AcceptableName(string name) => !string.IsNullOrEmpty(name) && (char.IsLetter(name[0]) || name[0] == '_') && name.All(c => char.IsLetterOrDigit(c) || c == '_');

    public FieldBuilder AddSimpleField(string name, Type type) => add(new FieldBuilder(name, ContainerType.Simple, type, null));
    public FieldBuilder AddArrayField(string name, Type type) => add(new FieldBuilder(name, ContainerType.Array, type, null));
    public FieldBuilder AddMapField(string name, Type keyType, Type valueType) => add(new FieldBuilder(name, ContainerType.Map, valueType, keyType));

    private FieldBuilder add(FieldBuilder field)
    {
      if (!AcceptableName(field.Name) || m_fields.Any(f => f.Name == field.Name))
        throw new Autodesk.Revit.Exceptions.ArgumentException("Invalid or duplicate field name: " + field.Name);
      m_fields.Add(field);
      return field;
    }

    /// <summary>Registers the schema; a schema already registered under the GUID is returned as it is.</summary>
    public Schema Finish()
    {
      if (!Ready())
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The schema has no name.");
      Schema existing = Schema.Lookup(m_guid);
      if (existing != null)
        return existing;
      var schema = new Schema(m_guid, m_name, m_vendorId, m_documentation, m_applicationGuid, m_readAccess, m_writeAccess);
      foreach (FieldBuilder f in m_fields)
        schema.AddField(new Field(schema, f.Name, f.ContainerType, f.ValueType, f.KeyType, f.SubSchemaGuid, f.Documentation, f.Spec));
      Schema.Register(schema);
      return schema;
    }
  }
}
