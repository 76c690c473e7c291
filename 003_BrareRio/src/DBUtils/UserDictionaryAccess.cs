using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// This class is used to save and retrieve any StorableData tied to the current user inside the document
    /// </summary>
    public class UserDictionaryAccess : DictionaryAccessBase
    {
        private readonly Storage m_storage;

        /// <summary>
        /// The constructor takes a document to save / load user dictionary items
        /// </summary>
        /// <param name="doc">The Revit document to save / load user dictionary items</param>
        /// <exception cref="ArgumentNullException">If arg <paramref name="doc"/> is null</exception>
        public UserDictionaryAccess(Document doc)
        {
            if (doc == null) throw new ArgumentNullException();

            // The dictionary is keyed by the Revit user name: different users of one document get
            // separate entries, and users with the same name share one.
            string userId = doc.Application.Username;
            m_storage = new Storage(doc, userId);
        }

        protected override void subDeleteFromDictionary<T>(string entryId)
        {
            m_storage.remove<T>(entryId);
        }

        protected override bool subReadFromDictionaryGeneric<T>(string entryId, out T value)
        {
            bool retVal = m_storage.read<T>(entryId, out value);
            return retVal;
        }
        
        /// <summary>
        /// Writes modify the document (storage creation and SetEntity), so the caller needs an open
        /// transaction.
        /// </summary>
        protected override void subWriteToDictionaryGeneric<T>(string entryId, T value)
        {
            m_storage.write<T>(entryId, value);
        }
        
        /// <summary>
        /// Lookup existing internal Schema or create a new instance.
        /// </summary>
        /// <returns>The initialized Schema.</returns>
        private static Schema getOrCreateDictionarySchema()
        {
            // This fixed GUID identifies the stored dictionaries across sessions and documents;
            // changing it leaves existing data unreadable through this class.
            Guid schemaGuid = new Guid("A4239F09-87A7-4C11-9F15-B5C470132D6A");

            if (Schema.Lookup(schemaGuid) != null)
            {
                return Schema.Lookup(schemaGuid);
            }
            
            // Create a new guid and build schema.
            SchemaBuilder builder = new SchemaBuilder(schemaGuid);
            builder.SetSchemaName("BrareRio_Schema_User_Dictionary");
            builder.SetVendorId("SOFI");
            builder.SetReadAccessLevel(AccessLevel.Public);
            builder.SetWriteAccessLevel(AccessLevel.Public);

            // create a simple date field that contains a user ID
            FieldBuilder userIdFieldBuilder = builder.AddSimpleField("UserId", typeof(string));
            userIdFieldBuilder.SetDocumentation("User Id.");

            // create map fields to store any part of the user dictionary
            FieldBuilder generalStringField = createGeneralDictionaryMapField(builder, typeof(string));
            generalStringField.SetDocumentation("General String data.");

            // create map fields to store any part of the user dictionary
            FieldBuilder generalBoolField = createGeneralDictionaryMapField(builder, typeof(bool));
            generalBoolField.SetDocumentation("General Boolean data.");

            // create map fields to store any part of the user dictionary
            FieldBuilder generalByteField = createGeneralDictionaryMapField(builder, typeof(byte));
            generalByteField.SetDocumentation("General Byte data.");

            // create map fields to store any part of the user dictionary
            FieldBuilder generalIntField = createGeneralDictionaryMapField(builder, typeof(int));
            generalIntField.SetDocumentation("General Int32 data.");

            // create map fields to store any part of the user dictionary
            FieldBuilder generalDoubleField = createGeneralDictionaryMapField(builder, typeof(double));
            // The double, XYZ and UV fields use the Custom spec; getDisplayUnitTypeForType must
            // pass UnitTypeId.Custom for exactly these types, or Get and Set fail.
            generalDoubleField.SetSpec(SpecTypeId.Custom);
            generalDoubleField.SetDocumentation("General Double data.");

            // create map fields to store any part of the user dictionary
            FieldBuilder generalElemIdField = createGeneralDictionaryMapField(builder, typeof(ElementId));
            generalElemIdField.SetDocumentation("General ElementId data.");

            // create map fields to store any part of the user dictionary
            FieldBuilder generalGuidField = createGeneralDictionaryMapField(builder, typeof(System.Guid));
            generalGuidField.SetDocumentation("General GUID data.");

            // create map fields to store any part of the user dictionary
            FieldBuilder generalXyzField =
                createGeneralDictionaryMapField(builder, typeof(Autodesk.Revit.DB.XYZ));
            generalXyzField.SetSpec(SpecTypeId.Custom);
            generalXyzField.SetDocumentation("General XYZ data.");

            // create map fields to store any part of the user dictionary
            FieldBuilder generalUvField = createGeneralDictionaryMapField(builder, typeof(Autodesk.Revit.DB.UV));
            generalUvField.SetSpec(SpecTypeId.Custom);
            generalUvField.SetDocumentation("General UV data.");

            return builder.Finish();
        }
        
        /// <summary>
        /// Generates the field name for a general dictionary field.
        /// </summary>
        /// <param name="valueType">The value type of the field.</param>
        /// <returns> The field name.</returns>
        private static string getGeneralDictionaryFieldName(Type valueType)
        {
            // The name is built from the type's full name, e.g. typeof(double) gives
            // "System.DoubleData", stored as "System_DoubleData". Read and write rebuild it from
            // typeof(T), so only the nine types registered in the schema have a field.
            string fieldName = valueType.ToString() + "Data";

            // make sure no delimiter chars are in there
            fieldName = fieldName.Replace(".", "_");

            return fieldName;
        }

        /// <summary>
        /// Creates a general map field for the ExtensibleStorage.
        /// </summary>
        /// <param name="builder">The schema builder which is used to create the field.</param>
        /// <param name="valueType">The value type of the map.</param>
        /// <returns> The field builder for the map field.</returns>
        private static FieldBuilder createGeneralDictionaryMapField(SchemaBuilder builder, Type valueType)
        {
            string fieldName = getGeneralDictionaryFieldName(valueType);

            // Every map is keyed by string entry ids.
            return builder.AddMapField(fieldName, typeof(string), valueType);
        }

        /// <summary>
        /// Implementation for reading and writing the user dictionary using ExtensibleStorage.
        /// </summary>
        private class Storage
        {
            /// <summary>
            /// The document wherein the user info is saved.
            /// </summary>
            private readonly Document m_doc;

            /// <summary>
            /// The currently logged in user.
            /// </summary>
            private readonly string m_userId;

            /// <summary>
            /// Entity holding the actual user dictionary.
            /// </summary>
            private readonly Entity m_entity;

            /// <summary>
            /// Storage object holding the entity for this user.
            /// </summary>
            private DataStorage m_storage;

            /// <summary>
            /// Constructor, reads or writes from storage
            /// </summary>
            /// <param name="doc">The current document.</param>
            /// <param name="userId"> The user for which the storage is created for.</param>
            public Storage(Document doc, string userId)
            {
                m_doc = doc;
                m_userId = userId;

                // load schema
                Schema schema = UserDictionaryAccess.getOrCreateDictionarySchema();

                // Check if we have a storage created for this user
                ExtensibleStorageFilter esf = new ExtensibleStorageFilter(schema.GUID);
                FilteredElementCollector collector = new FilteredElementCollector(m_doc);
                collector.OfClass(typeof(DataStorage)).WherePasses(esf);
                // A linear scan that takes the first storage whose UserId matches exactly
                // (ordinal, case-sensitive).
                foreach (DataStorage storage in collector)
                {
                    Entity entity = storage.GetEntity(schema);
                    if (entity.Get<string>("UserId") == m_userId)
                    {
                        // Found storage element
                        m_storage = storage;
                        m_entity = entity;
                        break;
                    }
                }

                // Check if we got an entity from the storage
                if (m_entity == null)
                {
                    // No access to storage element so far, create new entity
                    m_entity = new Entity(schema.GUID);
                    m_entity.Set("UserId", m_userId);
                }
            }
            
            /// <summary>
            /// Remove a storable data type within the user dictionary.
            /// </summary>
            /// <param name="entryId">
            /// The stored key
            /// </param>
            /// <typeparam name="T">
            /// A type that implements IStorableData.
            /// </typeparam>
            public void remove<T>(string entryId)
            {
                IDictionary<string, T> map = getOrCreateDataMap<T>();
                // The document is touched only when the key existed.
                if (map.Remove(entryId))
                {
                    writeDataMapToEntity(map);
                    writeDataToStorage();
                }
            }

            /// <summary>
            /// Storage read method.
            /// </summary>
            /// <param name="entryId"> Key value.</param>
            /// <param name="value"> The stored value.</param>
            /// <typeparam name="T"> The type.</typeparam>
            public bool read<T>(string entryId,out T value)
            {
                IDictionary<string, T> map = getOrCreateDataMap<T>();
                // A missing key returns false with default(T) and writes nothing.
                return map.TryGetValue(entryId, out value);
            }

            /// <summary>
            /// Storage write method.
            /// </summary>
            /// <param name="entryId"> Key value.</param>
            /// <param name="value"> The stored value.</param>
            /// <typeparam name="T"> The type.</typeparam>
            public void write<T>(string entryId, T value)
            {
                IDictionary<string, T> map = getOrCreateDataMap<T>();
                // An existing key is overwritten. The whole map for T is then written back to the
                // entity and to storage.
                map[entryId] = value;
                writeDataMapToEntity(map);
                writeDataToStorage();
            }
            
            /// <summary>
            /// Retrieves the data map from the entity. If no map can be found then a new one is created.
            /// </summary>
            /// <typeparam name="T">The type of the map.</typeparam>
            /// <returns>The data map.</returns>
            private IDictionary<string, T> getOrCreateDataMap<T>()
            {
                // get the storage field name for this key type
                string fieldName = getGeneralDictionaryFieldName(typeof(T));

                // The field name and unit must match those used in writeDataMapToEntity, or reads
                // and writes address different data.
                ForgeTypeId unitTypeId = getDisplayUnitTypeForType<T>();
                
                return m_entity.Get<IDictionary<string, T>>(fieldName, unitTypeId);
            }
            
            /// <summary>
            /// Writes the data map into the entity.
            /// </summary>
            /// <typeparam name="T">The store types.</typeparam>
            /// <param name="map">The data to be stored.</param>
            private void writeDataMapToEntity<T>(IDictionary<string, T> map)
            {
                string fieldName = getGeneralDictionaryFieldName(typeof(T));

                ForgeTypeId unitTypeId = getDisplayUnitTypeForType<T>();
                
                // store in entity
                m_entity.Set(fieldName, map, unitTypeId);
            }

            /// <summary>
            /// Writes the entity into the storage.
            /// </summary>
            private void writeDataToStorage()
            {
                // Created once and reused by all later writes of this instance.
                if (m_storage == null)
                {
                    m_storage = DataStorage.Create(m_doc);
                }
                
                //store the entity in the DataStorage
                m_storage.SetEntity(m_entity);
            }

            private static ForgeTypeId getDisplayUnitTypeForType<T>()
            {
                // An empty ForgeTypeId is used for types without a unit spec; only the Custom-spec
                // fields need UnitTypeId.Custom.
                ForgeTypeId unitTypeId = new ForgeTypeId();
                
                // for compatibility number and vectors are always stored in metric units
                if (typeof(T) == typeof(double)
                    || typeof(T) == typeof(Autodesk.Revit.DB.XYZ)
                    || typeof(T) == typeof(Autodesk.Revit.DB.UV))
                {
                    unitTypeId = UnitTypeId.Custom;
                }

                return unitTypeId;
            }
        }
    }
}
