// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage.Entity): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  /// <summary>
  /// Field values of one schema. Get returns copies of arrays and maps; Set stores copies, as the
  /// element keeps its own copy on SetEntity.
  /// </summary>
  public class Entity
  {
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public Entity() { }

    public Entity(Schema schema)
    {
      Schema = schema ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("schema");
    }

    public Entity(Guid schemaGuid) : this(Schema.Lookup(schemaGuid) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("No schema with this GUID."))
    {
    }

    public Entity(Entity other)
    {
      Schema = other.Schema;
      foreach (var pair in other.m_values)
        m_values[pair.Key] = copyValue(pair.Value);
    }

    public Schema Schema { get; }
    public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;
    public bool IsValid() => Schema != null;
    public bool IsValidObject => true;

    internal Entity Copy() => IsValid() ? new Entity(this) : new Entity();

    private Field field(string name)
    {
      if (!IsValid())
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The entity is not valid.");
      return Schema.GetField(name) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The schema has no field " + name + ".");
    }

    public FieldType Get<FieldType>(string fieldName) => Get<FieldType>(field(fieldName));
    /// <summary>
    /// The unit argument is ignored, so values come back exactly as stored, whereas Revit converts
    /// them from internal units to the unit given.
    /// </summary>
    public FieldType Get<FieldType>(string fieldName, ForgeTypeId unitTypeId) => Get<FieldType>(field(fieldName));
    public FieldType Get<FieldType>(Field field, ForgeTypeId unitTypeId) => Get<FieldType>(field);

    public FieldType Get<FieldType>(Field field)
    {
      if (m_values.TryGetValue(field.FieldName, out object value))
        return (FieldType)copyValue(value);
      return (FieldType)emptyValue(field);
    }

    public void Set<FieldType>(string fieldName, FieldType value) => Set(field(fieldName), value);
    /// <summary>
    /// The unit argument is ignored and the value is stored as given, whereas Revit converts it
    /// from that unit to internal units.
    /// </summary>
    public void Set<FieldType>(string fieldName, FieldType value, ForgeTypeId unitTypeId) => Set(field(fieldName), value);
    public void Set<FieldType>(Field field, FieldType value, ForgeTypeId unitTypeId) => Set(field, value);

    /// <summary>
    /// This stub does not check that FieldType matches the field's value type, which Revit rejects
    /// with an exception; a mismatch is stored and may fail later as an InvalidCastException in
    /// Get.
    /// </summary>
    public void Set<FieldType>(Field field, FieldType value)
    {
      if (value == null)
        throw new Autodesk.Revit.Exceptions.ArgumentNullException(field.FieldName);
      m_values[field.FieldName] = copyValue(value);
    }

    public void Clear(string fieldName) => m_values.Remove(field(fieldName).FieldName);

    private static object emptyValue(Field field)
    {
      switch (field.ContainerType)
      {
        case ContainerType.Array:
          return Activator.CreateInstance(typeof(List<>).MakeGenericType(field.ValueType));
        case ContainerType.Map:
          return Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
        default:
          if (field.ValueType == typeof(string)) return string.Empty;
          if (field.ValueType == typeof(Entity)) return new Entity();
          if (field.ValueType == typeof(ElementId)) return ElementId.InvalidElementId;
          if (field.ValueType == typeof(XYZ)) return XYZ.Zero;
          if (field.ValueType == typeof(UV)) return new UV(0, 0);
          return field.ValueType.IsValueType ? Activator.CreateInstance(field.ValueType) : null;
      }
    }

    /// <summary>Copies arrays, maps and sub-entities so stored data is not shared with the caller.</summary>
    private static object copyValue(object value)
    {
      if (value is Entity entity)
        return entity.Copy();
      Type type = value?.GetType();
      if (type != null && type.IsGenericType)
      {
        Type[] args = type.GetGenericArguments();
        if (value is System.Collections.IDictionary map && args.Length == 2)
        {
          var copy = (System.Collections.IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
          foreach (System.Collections.DictionaryEntry e in map)
            copy[e.Key] = copyValue(e.Value);
          return copy;
        }
        if (value is System.Collections.IList list && args.Length == 1)
        {
          var copy = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(args));
          foreach (object item in list)
            copy.Add(copyValue(item));
          return copy;
        }
      }
      return value;
    }
  }
}
