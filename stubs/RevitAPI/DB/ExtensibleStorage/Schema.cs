// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage.Schema): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  /// <summary>The layout of entities; schemas live for the session, looked up by GUID.</summary>
  public class Schema
  {
    private static readonly Dictionary<Guid, Schema> s_schemas = new Dictionary<Guid, Schema>();
    private readonly List<Field> m_fields = new List<Field>();

    internal Schema(Guid guid, string name, string vendorId, string documentation, Guid applicationGuid, AccessLevel readAccess, AccessLevel writeAccess)
    {
      GUID = guid;
      SchemaName = name;
      VendorId = vendorId;
      Documentation = documentation;
      ApplicationGUID = applicationGuid;
      ReadAccessLevel = readAccess;
      WriteAccessLevel = writeAccess;
    }

    public Guid GUID { get; }
    public string SchemaName { get; }
    public string VendorId { get; }
    public string Documentation { get; }
    public Guid ApplicationGUID { get; }
    public AccessLevel ReadAccessLevel { get; }
    public AccessLevel WriteAccessLevel { get; }
    /// <summary>
    /// This is fixed to true here, whereas in Revit it turns false once the object is no longer
    /// valid, for example after its schema is erased.
    /// </summary>
    public bool IsValidObject => true;

    internal void AddField(Field field) => m_fields.Add(field);
    public Field GetField(string name) => m_fields.FirstOrDefault(f => f.FieldName == name);

    internal static void Register(Schema schema) { lock (s_schemas) s_schemas[schema.GUID] = schema; }
    public static Schema Lookup(Guid guid) { lock (s_schemas) return s_schemas.TryGetValue(guid, out Schema s) ? s : null; }
  }
}
