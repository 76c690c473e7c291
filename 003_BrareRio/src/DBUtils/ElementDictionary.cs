using System;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
  /// <summary>
  /// Stores typed key-value maps on an element in extensible storage: a parent entity maps user ids
  /// to dictionary entities, and each dictionary entity has one map per supported value type.
  /// </summary>
  public abstract class ElementDictionary : DictionaryAccessBase
  {
    /// <summary>
    /// The Schema Guid Used by this class.
    /// </summary>
    public static Guid SchemaGuid { get { return kSchemaGuid; } }

    /// <summary>
    /// Create a new instance of the ElementDictionary.
    /// </summary>
    /// <param name="elem">An element to work with.</param>
    /// <param name="userId">An unique userId. All elements with this userId are linked.</param>
    public ElementDictionary(Element elem, string userId)
    {
      if (elem == null)
        throw new ArgumentNullException();
      // An empty or whitespace user id is rejected because it keys the parent map.
      if (string.IsNullOrWhiteSpace(userId))
        throw new ArgumentNullException();
      this.m_storage = new ElementDictionary.Storage(elem, userId);
    }

    #region DictionaryAccessBase Retrievers
    /// <summary>
    /// Delete an entry (key-value) from the Dictionary
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="entryId">The entry to delete.</param>
    protected override void subDeleteFromDictionary<T>(string entryId)
    {
      this.m_storage.remove<T>(entryId);
    }

    /// <summary>
    /// Read a value from the dictionary.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    /// <param name="entryId">Read the entry with the specified by entryId.</param>
    /// <param name="value">The read value.</param>
    /// <returns>true if the entry was found.</returns>
    protected override bool subReadFromDictionaryGeneric<T>(string entryId, out T value)
    {
      return this.m_storage.read<T>(entryId, out value);
    }

    /// <summary>
    /// Write a value to the Dictionary.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    /// <param name="entryId">The key to store. Must not be == null.</param>
    /// <param name="value">The value to store.</param>
    protected override void subWriteToDictionaryGeneric<T>(string entryId, T value)
    {
      this.m_storage.write<T>(entryId, value);
    }
    #endregion


    #region private
    /// <summary>
    /// This GUID and the sub schema GUID identify data already saved in models; changing either
    /// hides existing data.
    /// </summary>
    private static Guid kSchemaGuid = new Guid("9273F2B5-40C5-4BC1-BFE3-EC6A4DC1C4FE");

    const string kUser2EntityFieldName = "User_To_Entity_Map";

    // The storage of the target element.
    private readonly ElementDictionary.Storage m_storage;

    private static Schema getOrCreateParentSchema()
    {
      if (Schema.Lookup(ElementDictionary.SchemaGuid) != null)
        return Schema.Lookup(ElementDictionary.SchemaGuid);
      SchemaBuilder builder = new SchemaBuilder(ElementDictionary.SchemaGuid);
      builder.SetSchemaName("BrareRio_Schema_User_Entity_Dictionary");
      builder.SetVendorId("ZALLALIN");
      builder.SetReadAccessLevel(AccessLevel.Public);
      builder.SetWriteAccessLevel(AccessLevel.Public);
      // This field name must match the name used by Storage to read and write the parent map.
      FieldBuilder fieldBuilder = builder.AddMapField("User_To_Entity_Map", typeof(string), typeof(Entity));
      // Docnote
      fieldBuilder.SetDocumentation("UserId to dictionary.");
      // GUID of the sub schema.
      fieldBuilder.SetSubSchemaGUID(new Guid("891A0B62-0E0C-44FF-AF6B-74C65C1D98E6"));
      return builder.Finish();
    }

    private static Schema getOrCreateDictionarySchema()
    {
      // Only the types declared below can be stored; any other T fails on access because no field
      // exists for it.
      Guid schemaGuid = new Guid("891A0B62-0E0C-44FF-AF6B-74C65C1D98E6");
      if (Schema.Lookup(schemaGuid) != null)
        return Schema.Lookup(schemaGuid);

      SchemaBuilder builder = new SchemaBuilder(schemaGuid);
      builder.SetSchemaName("BrareRio_Schema_Entity_Dictionary");
      builder.SetVendorId("ZALLALIN");
      builder.SetReadAccessLevel(AccessLevel.Public);
      builder.SetWriteAccessLevel(AccessLevel.Public);

      FieldBuilder fb = createGeneralDictionaryMapField(builder, typeof(string));
      fb.SetDocumentation("General String data.");

      FieldBuilder fb2 = createGeneralDictionaryMapField(builder, typeof(bool));
      fb2.SetDocumentation("General Boolean data.");

      FieldBuilder fb3 = createGeneralDictionaryMapField(builder, typeof(byte));
      fb3.SetDocumentation("General Byte data.");

      FieldBuilder fb4 = createGeneralDictionaryMapField(builder, typeof(int));
      fb4.SetDocumentation("General Int32 data.");

      FieldBuilder fb5 = createGeneralDictionaryMapField(builder, typeof(double));
      // Double, XYZ and UV fields need a spec, and Custom avoids unit conversion; reads and writes
      // pass UnitTypeId.Custom to match.
      fb5.SetSpec(SpecTypeId.Custom);
      fb5.SetDocumentation("General Double data.");

      FieldBuilder fb6 = createGeneralDictionaryMapField(builder, typeof(ElementId));
      fb6.SetDocumentation("General ElementId data.");

      FieldBuilder fb7 = createGeneralDictionaryMapField(builder, typeof(Guid));
      fb7.SetDocumentation("General GUID data.");

      FieldBuilder fb8 = createGeneralDictionaryMapField(builder, typeof(XYZ));
      fb8.SetSpec(SpecTypeId.Custom);
      fb8.SetDocumentation("General XYZ data.");

      FieldBuilder fb9 = createGeneralDictionaryMapField(builder, typeof(UV));
      fb9.SetSpec(SpecTypeId.Custom);
      fb9.SetDocumentation("General UV data.");

      return builder.Finish();
    }

    /// <summary>
    /// Field name comes from the full type name with dots replaced, e.g. System.Int32 becomes
    /// System_Int32Data.
    /// </summary>
    private static string getGeneralDictionaryFieldName(Type valueType)
    {
      string s = valueType.ToString() + "Data";
      s = s.Replace(".", "_");
      return s;
    }

    private static FieldBuilder createGeneralDictionaryMapField(
      SchemaBuilder builder,
      Type valueType)
    {
      string generalDictionaryFieldName = getGeneralDictionaryFieldName(valueType);
      return builder.AddMapField(generalDictionaryFieldName, typeof(string), valueType);
    }
    #endregion

    private class Storage
    {
      public Storage(Element elem, string userId)
      {
        this.m_element = elem;
        this.m_userId = userId;
        // The dictionary schema is created first, since the parent schema refers to it as its sub
        // schema.
        ElementDictionary.getOrCreateDictionarySchema();
        Schema parentSchema = ElementDictionary.getOrCreateParentSchema();
        this.m_parent_entity = this.m_element.GetEntity(parentSchema);
        // An element without data gets a new empty parent entity, which is only attached to the
        // element on the first write.
        if (!this.m_parent_entity.IsValid())
        {
          this.m_parent_entity = new Entity(parentSchema.GUID);
        }
        IDictionary<string, Entity> entitiesDict = this.m_parent_entity.Get<IDictionary<string, Entity>>("User_To_Entity_Map");
        // Adds an empty dictionary for a new user id; this change is likewise saved only by a
        // later write.
        if (!entitiesDict.ContainsKey(this.m_userId))
        {
          entitiesDict.Add(this.m_userId, new Entity(ElementDictionary.getOrCreateDictionarySchema().GUID));
          this.m_parent_entity.Set("User_To_Entity_Map", entitiesDict);
        }
        this.m_entity = entitiesDict[this.m_userId];
      }
      #region members
      // The target element.
      private readonly Element m_element;
      // The user id. Used to store all elments on parent level. This way one can find all elements with the same parent "key".
      private readonly string m_userId;
      // The Parent entity if exists
      private readonly Entity m_parent_entity;
      // The stored element dictionary.
      private readonly Entity m_entity;
      #endregion

      /// <summary>
      /// Removes an entry from the dictionary.
      /// </summary>
      /// <typeparam name="T">The type of the entry value.</typeparam>
      /// <param name="entryId">The entry id to remove.</param>
      public void @remove<T>(string entryId)
      {
        // Removing a missing key returns without touching the element.
        IDictionary<string, T> map = this.getDataMap<T>();
        if (!map.Remove(entryId))
          return;
        this.writeDataMapToEntity<T>(map);
        this.writeDataToElement();
      }

      /// <summary>
      /// Reads an entry from the dictionary.
      /// </summary>
      /// <typeparam name="T">The value type.</typeparam>
      /// <param name="entryId">The entry to read.</param>
      /// <param name="value">The read value.</param>
      /// <returns>true if the entry was found.</returns>
      public bool read<T>(string entryId, out T value)
      {
        IDictionary<string, T> map = this.getDataMap<T>();
        return map.TryGetValue(entryId, out value);
      }

      /// <summary>
      /// Writes an entry to the map.
      /// Overrides or adds a new entry.
      /// </summary>
      /// <typeparam name="T">The value type.</typeparam>
      /// <param name="entryId">The target key.</param>
      /// <param name="value">The value to write.</param>
      public void write<T>(string entryId, T value)
      {
        // Existing keys are overwritten; every write re-saves the full parent entity on the
        // element.
        IDictionary<string, T> map = this.getDataMap<T>();
        map[entryId] = value;
        this.writeDataMapToEntity<T>(map);
        this.writeDataToElement();
      }

      private IDictionary<string, T> getDataMap<T>()
      {
        string dict_field_name = ElementDictionary.getGeneralDictionaryFieldName(typeof(T));
        ForgeTypeId displayUnitTypeForType = getDisplayUnitTypeForType<T>();
        return this.m_entity.Get<IDictionary<string, T>>(dict_field_name, displayUnitTypeForType);
      }

      private void writeDataMapToEntity<T>(IDictionary<string, T> map)
      {
        string dict_field_name = ElementDictionary.getGeneralDictionaryFieldName(typeof(T));
        ForgeTypeId displayUnitTypeForType = getDisplayUnitTypeForType<T>();
        // Entities are held as values, so the updated dictionary entity must be put back into the
        // parent map before the parent is saved.
        this.m_entity.Set<IDictionary<string, T>>(dict_field_name, map, displayUnitTypeForType);
        IDictionary<string, Entity> dictionary = this.m_parent_entity.Get<IDictionary<string, Entity>>("User_To_Entity_Map");
        dictionary[this.m_userId] = this.m_entity;

        this.m_parent_entity.Set<IDictionary<string, Entity>>("User_To_Entity_Map", dictionary);
      }

      private void writeDataToElement()
      {
        this.m_element.SetEntity(this.m_parent_entity);
      }

      private static ForgeTypeId getDisplayUnitTypeForType<T>()
      {
        // Non-measurable types use an empty type id; only double, XYZ and UV use Custom, matching
        // the fields that were given a spec.
        ForgeTypeId forgeTypeId = new ForgeTypeId();
        if (typeof(T) == typeof(double) || typeof(T) == typeof(XYZ) || typeof(T) == typeof(UV))
          forgeTypeId = UnitTypeId.Custom;
        return forgeTypeId;
      }
    }
  }
}
