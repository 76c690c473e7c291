/******************************************************************************/
/* Used Directories                                                           */
/******************************************************************************/
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
/******************************************************************************/
/* Global (Module) Declarations                                               */
/******************************************************************************/
namespace BrareRio.DBUtils
{
    /// <summary>
    /// Project-level dictionary kept in Revit extensible storage. Each instance wraps a Storage
    /// that reads, once at construction, the current-schema entity from the document's DataStorage
    /// element and creates that element only on the first write. Values live in one string-keyed
    /// map field per supported type. Static helpers find the element through a cache keyed by
    /// document path and migrate dictionaries kept in older layouts on the ProjectInfo element.
    /// </summary>
    public class ProjectDictionaryAccess : DictionaryAccessBase
    {
        /// <summary>
        /// Built once in the constructor; every read, write and delete of this instance goes
        /// through it.
        /// </summary>
        private readonly Storage m_storage;

        /// <summary>
        /// Creates a new project dictionary access.
        /// </summary>
        /// <param name="doc">Must not be null.</param>
        public ProjectDictionaryAccess(Document doc)
        {
            if (doc == null)
                throw new ArgumentNullException();

            // The schema and the DataStorage element are looked up here, once, and reused for the
            // life of this object.
            m_storage = new Storage(doc);
        }

        /// <summary>
        /// Each of the three overrides forwards straight to Storage, which chooses the map field by
        /// T.
        /// </summary>
        protected override void subDeleteFromDictionary<T>(string entryId)
        {
            m_storage.remove<T>(entryId);
        }

        protected override bool subReadFromDictionaryGeneric<T>(string entryId, out T value)
        {
            return m_storage.read(entryId, out value);
        }

        protected override void subWriteToDictionaryGeneric<T>(String entryId, T value)
        {
            m_storage.write(entryId, value);
        }

        /// <summary>
        /// Finds the DataStorage element carrying an entity of schema. It tries the path-keyed
        /// cache of UniqueIds first, then scans every DataStorage element with an
        /// ExtensibleStorageFilter, and returns null when the document has none.
        /// </summary>
        static private DataStorage getProjectDictionaryDataStorage(
            Document doc, Schema schema)
        {
            if (doc == null || schema == null)
                throw new ArgumentNullException();

            // query cache
            string storageUniqueId;
            // Unsaved documents have a blank PathName, so they skip the cache and are always
            // scanned.
            if (!string.IsNullOrWhiteSpace(doc.PathName) &&
                s_projectDictionaryDataStorageGUIds.TryGetValue(doc.PathName, out storageUniqueId))
            {
                DataStorage cachedResult = DocumentHelper.getElement<DataStorage>(doc, storageUniqueId);
                if (cachedResult != null)
                    return cachedResult;

                // The cached UniqueId no longer yields an element, so the stale entry is dropped
                // and the scan below refills it.
                s_projectDictionaryDataStorageGUIds.Remove(doc.PathName);
            }

            ExtensibleStorageFilter filter = new ExtensibleStorageFilter(schema.GUID);

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> otherElements = collector.OfClass(typeof(DataStorage)).
                WherePasses(filter).ToElements();
            // No matching element means no dictionary has been written to this document yet.
            if (otherElements.IsNullOrEmpty())
                return null;
            // At most one such element is expected; if there are more, only the first is returned
            // and cached.
            Debug.rvt_assert(otherElements.Count == 1);

            // update cache
            if (!string.IsNullOrWhiteSpace(doc.PathName))
                s_projectDictionaryDataStorageGUIds[doc.PathName] = otherElements[0].UniqueId;

            return otherElements[0] as DataStorage;
        }

        /// <summary>
        /// Drops the cached DataStorage id for one document path, so the next lookup scans again;
        /// blank paths throw.
        /// </summary>
        public static void clearProjectDictionaryCache(string documentPath)
        {
            if (string.IsNullOrWhiteSpace(documentPath))
                throw new ArgumentNullException();

            s_projectDictionaryDataStorageGUIds.Remove(documentPath);
        }

        /// <summary>
        /// Returns the registered current schema, or builds it: vendor-only read and write access,
        /// with one string-keyed map field per supported value type. Field names come from
        /// getGeneralDictionaryFieldName, which Storage and the V1 upgrade also use to reach these
        /// fields, so all three must derive names the same way.
        /// </summary>
        static private Schema getOrCreateDictionarySchema()
        {
            Guid SCHEMA_GUID = new Guid("39453CB2-2014-0001-B31B-DCCBBE66B44C");

            if (Schema.Lookup(SCHEMA_GUID) != null)
                return Schema.Lookup(SCHEMA_GUID);


            SchemaBuilder builder = new SchemaBuilder(SCHEMA_GUID);

            builder.SetSchemaName("BrareRio_Schema_Project_Dictionary");
            builder.SetVendorId("ZALLALIN");
            builder.SetReadAccessLevel(AccessLevel.Vendor);
            builder.SetWriteAccessLevel(AccessLevel.Vendor);


            FieldBuilder varStringMapField = createGeneralDictionaryMapField(builder, typeof(string));
            varStringMapField.SetDocumentation("General String data.");

            FieldBuilder varBoolMapField = createGeneralDictionaryMapField(builder, typeof(bool));
            varBoolMapField.SetDocumentation("General Boolean data.");

            FieldBuilder varByteMapField = createGeneralDictionaryMapField(builder, typeof(byte));
            varByteMapField.SetDocumentation("General Byte data.");

            FieldBuilder varIntMapField = createGeneralDictionaryMapField(builder, typeof(int));
            varIntMapField.SetDocumentation("General Int32 data.");

            FieldBuilder varDoubleMapField = createGeneralDictionaryMapField(builder, typeof(double));
            // double, XYZ and UV fields get the custom spec; Storage and the V1 upgrade pass
            // UnitTypeId.Custom for exactly these three types.
            varDoubleMapField.SetSpec(SpecTypeId.Custom);
            varDoubleMapField.SetDocumentation("General Double data.");

            FieldBuilder varElementIdMapField = createGeneralDictionaryMapField(
                builder, typeof(ElementId));
            varElementIdMapField.SetDocumentation("General ElementId data.");

            FieldBuilder varGuidMapField = createGeneralDictionaryMapField(builder, typeof(Guid));
            varGuidMapField.SetDocumentation("General GUID data.");

            FieldBuilder varXYZField = createGeneralDictionaryMapField(builder, typeof(XYZ));
            varXYZField.SetSpec(SpecTypeId.Custom);
            varXYZField.SetDocumentation("General XYZ data.");

            FieldBuilder varUVField = createGeneralDictionaryMapField(builder, typeof(UV));
            varUVField.SetSpec(SpecTypeId.Custom);
            varUVField.SetDocumentation("General UV data.");

            return builder.Finish();
        }

        /// <summary>
        /// Builds the older layout that was kept on ProjectInfo. It matches the current schema
        /// field for field and differs only in its GUID and its Application-level write access,
        /// which lets upgradeToVersion2014_0 open old entities.
        /// </summary>
        static private Schema getOrCreateDeprecatedDictionarySchema_V1()
        {
            Guid SCHEMA_GUID = new Guid("39453CB2-04EF-4E1B-B31B-DCCBBE66B44C");

            if(Schema.Lookup(SCHEMA_GUID) != null)
                return Schema.Lookup(SCHEMA_GUID);


            SchemaBuilder builder = new SchemaBuilder(SCHEMA_GUID);

            builder.SetSchemaName("BrareRio_Schema_Project_Dictionary");
            builder.SetVendorId("ZALLALIN");
            builder.SetReadAccessLevel(AccessLevel.Vendor);
            builder.SetWriteAccessLevel(AccessLevel.Application);


            FieldBuilder varStringMapField = createGeneralDictionaryMapField(builder, typeof(string));
            varStringMapField.SetDocumentation("General String data.");

            FieldBuilder varBoolMapField = createGeneralDictionaryMapField(builder, typeof(bool));
            varBoolMapField.SetDocumentation("General Boolean data.");

            FieldBuilder varByteMapField = createGeneralDictionaryMapField(builder, typeof(byte));
            varByteMapField.SetDocumentation("General Byte data.");

            FieldBuilder varIntMapField = createGeneralDictionaryMapField(builder, typeof(int));
            varIntMapField.SetDocumentation("General Int32 data.");

            FieldBuilder varDoubleMapField = createGeneralDictionaryMapField(builder, typeof(double));
            varDoubleMapField.SetSpec(SpecTypeId.Custom);
            varDoubleMapField.SetDocumentation("General Double data.");

            FieldBuilder varElementIdMapField = createGeneralDictionaryMapField(
                builder, typeof(ElementId));
            varElementIdMapField.SetDocumentation("General ElementId data.");

            FieldBuilder varGuidMapField = createGeneralDictionaryMapField(builder, typeof(Guid));
            varGuidMapField.SetDocumentation("General GUID data.");

            FieldBuilder varXYZField = createGeneralDictionaryMapField(builder, typeof(XYZ));
            varXYZField.SetSpec(SpecTypeId.Custom);
            varXYZField.SetDocumentation("General XYZ data.");

            FieldBuilder varUVField = createGeneralDictionaryMapField(builder, typeof(UV));
            varUVField.SetSpec(SpecTypeId.Custom);
            varUVField.SetDocumentation("General UV data.");

            return builder.Finish();
        }

        /// <summary>
        /// Example: typeof(int) prints as System.Int32, giving System_Int32Data; ElementId gives
        /// Autodesk_Revit_DB_ElementIdData.
        /// </summary>
        static string getGeneralDictionaryFieldName(Type valueType)
        {
            string dataMapFieldName = valueType.ToString() + "Data";
            dataMapFieldName = dataMapFieldName.Replace(".", "_");
            return dataMapFieldName;
        }

        static FieldBuilder createGeneralDictionaryMapField(SchemaBuilder builder, Type valueType)
        {
            string dataMapFieldName = getGeneralDictionaryFieldName(valueType);
            // Keys are always strings; valueType is the map's value type.
            return builder.AddMapField(dataMapFieldName, typeof(string), valueType);
        }

        /// <summary>
        /// Upgrades a project dictionary from older versions to the current version.
        /// </summary>
        /// <param name="doc">Cannot be null.</param>
        public static void upgradeDocument(Document doc)
        {
            // Only upgradeToVersion2016_0 is called here; it runs the V1 step itself when no
            // DataStorage dictionary exists, so one call brings any older layout up to date.
            if (doc == null)
                throw new ArgumentNullException();

            upgradeToVersion2016_0(doc);
        }

        /// <summary>
        /// Upgrades a preliminary implementation of a project dictionary access based on DataStorage instead of directly writing project dictionaries on a ProjectInfo element.
        /// </summary>
        /// <param name="doc"></param>
        static private void upgradeToVersion2016_0(Document doc)
        {
            // Moves the dictionary entity from ProjectInfo onto a new DataStorage element, unless
            // one with the current schema already exists. It changes the document, creating an
            // element and setting and deleting entities.
            try
            {
                Schema currentDictSchema = getOrCreateDictionarySchema();
                DataStorage newDictStorage = getProjectDictionaryDataStorage(doc, currentDictSchema);
                // Already migrated, or written directly through Storage: nothing to do.
                if (newDictStorage != null)
                    return;

                Entity upgradedDict = upgradeToVersion2014_0(doc);
                // Neither layout exists on ProjectInfo, so the document stays without DataStorage
                // until the first write.
                if (upgradedDict == null)
                    return;

                Application.Instance.logMessage("ProjectDictionaryAccess.upgradeToVersion2016_0()." +
                    " Upgrading V2 dictionary to DataStorage mechanism.");

                // create new entry on data storage and store upgraded entity there

                newDictStorage = DataStorage.Create(doc);

                // The entity is set on the new element before it is deleted from ProjectInfo, so
                // at each step the data exists in at least one place.
                newDictStorage.SetEntity(upgradedDict);

                // Caches the new element so the next lookup for this path skips the scan.
                if (!string.IsNullOrWhiteSpace(doc.PathName))
                    s_projectDictionaryDataStorageGUIds[doc.PathName] = newDictStorage.UniqueId;


                // remove deprecated entries

                Element projectInfoElement = doc.getProjectInfoElement();
                // Removes the current-schema entity that upgradeToVersion2014_0 found or wrote on
                // ProjectInfo, now that DataStorage holds it.
                projectInfoElement.DeleteEntity(currentDictSchema);


                Application.Instance.logMessage("ProjectDictionaryAccess.upgradeToVersion2016_0()." +
                    " Upgrade of V2 dictionary to DataStorage mechanism was successful.");
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed; changes made before it are not undone here.
                Debug.rvt_assert(false);
                Application.Instance.logError("ProjectDictionaryAccess.upgradeToVersion2016_0()." +
                    " Unexpected Exception.", ex);
            }
        }

        /// <summary>
        /// Upgrades a preliminary implementation of a project dictionary access based on directly writing project dictionaries on a ProjectInfo element, by moving the data on the ProjectInfo element.
        /// </summary>
        /// <param name="doc"></param>
        static private Entity upgradeToVersion2014_0(Document doc)
        {
            if (doc == null)
                throw new ArgumentNullException();

            Element projectInfoElement = doc.getProjectInfoElement();
            if (projectInfoElement == null)
            {
                Debug.rvt_assert(false);
                return null;
            }

            try
            {
                // get schemata
                Schema newSchema = getOrCreateDictionarySchema();

                // try getting entity with new data schema
                Entity upgradedDict = projectInfoElement.GetEntity(newSchema);
                // Already in the current schema; returned unchanged, with no writes.
                if (upgradedDict.IsValid())
                    return upgradedDict;

                // try getting entity with old data schema
                Schema deprecatedSchema = getOrCreateDeprecatedDictionarySchema_V1();
                Entity oldDict = projectInfoElement.GetEntity(deprecatedSchema);
                // Neither layout is present: nothing to migrate.
                if (!oldDict.IsValid())
                    return null;


                Application.Instance.logMessage("ProjectDictionaryAccess.upgradeToVersion2014_0()." +
                    " Upgrading V1 dictionary.");

                // start upgrading V1 dictionary to V2
                upgradedDict = new Entity(newSchema);
                 // upgrade string dictionary
                string stringDictionaryName = getGeneralDictionaryFieldName(typeof(string));
                // Each of the nine maps is copied under the same field name, since both schemas
                // derive their names through getGeneralDictionaryFieldName.
                IDictionary<string, string> stringDictionary =
                    oldDict.Get<IDictionary<string, string>>(stringDictionaryName);
                upgradedDict.Set<IDictionary<string, string>>(stringDictionaryName, stringDictionary);
                 // upgrade Boolean dictionary
                string boolDictionaryName = getGeneralDictionaryFieldName(typeof(bool));
                IDictionary<string, bool> boolDictionary =
                    oldDict.Get<IDictionary<string, bool>>(boolDictionaryName);
                upgradedDict.Set<IDictionary<string, bool>>(boolDictionaryName, boolDictionary);
                 // upgrade Byte dictionary
                string byteDictionaryName = getGeneralDictionaryFieldName(typeof(byte));
                IDictionary<string, byte> byteDictionary =
                    oldDict.Get<IDictionary<string, byte>>(byteDictionaryName);
                upgradedDict.Set<IDictionary<string, byte>>(byteDictionaryName, byteDictionary);
                 // upgrade Int dictionary
                string intDictionaryName = getGeneralDictionaryFieldName(typeof(int));
                IDictionary<string, int> intDictionary =
                    oldDict.Get<IDictionary<string, int>>(intDictionaryName);
                upgradedDict.Set<IDictionary<string, int>>(intDictionaryName, intDictionary);
                 // upgrade Double dictionary
                string doubleDictionaryName = getGeneralDictionaryFieldName(typeof(double));
                // The double, XYZ and UV maps need UnitTypeId.Custom on both Get and Set, matching
                // the SpecTypeId.Custom their fields are declared with.
                IDictionary<string, double> doubleDictionary =
                    oldDict.Get<IDictionary<string, double>>(doubleDictionaryName, UnitTypeId.Custom);
                upgradedDict.Set<IDictionary<string, double>>(doubleDictionaryName,
                    doubleDictionary, UnitTypeId.Custom);
                 // upgrade Id dictionary
                string idDictionaryName = getGeneralDictionaryFieldName(typeof(ElementId));
                IDictionary<string, ElementId> idDictionary =
                    oldDict.Get<IDictionary<string, ElementId>>(idDictionaryName);
                upgradedDict.Set<IDictionary<string, ElementId>>(idDictionaryName, idDictionary);
                 // upgrade GUID dictionary
                string guidDictionaryName = getGeneralDictionaryFieldName(typeof(Guid));
                IDictionary<string, Guid> guidDictionary =
                    oldDict.Get<IDictionary<string, Guid>>(guidDictionaryName);
                upgradedDict.Set<IDictionary<string, Guid>>(guidDictionaryName, guidDictionary);
                 // upgrade XYZ dictionary
                string xyzDictionaryName = getGeneralDictionaryFieldName(typeof(XYZ));
                IDictionary<string, XYZ> xyzDictionary =
                    oldDict.Get<IDictionary<string, XYZ>>(xyzDictionaryName,
                    UnitTypeId.Custom);
                upgradedDict.Set<IDictionary<string, XYZ>>(xyzDictionaryName, xyzDictionary,
                    UnitTypeId.Custom);
                 // upgrade UV dictionary
                string uvDictionaryName = getGeneralDictionaryFieldName(typeof(UV));
                IDictionary<string, UV> uvDictionary =
                    oldDict.Get<IDictionary<string, UV>>(uvDictionaryName, UnitTypeId.Custom);
                upgradedDict.Set<IDictionary<string, UV>>(uvDictionaryName, uvDictionary,
                    UnitTypeId.Custom);

                // store upgraded dict
                projectInfoElement.SetEntity(upgradedDict);
                // remove old dict
                projectInfoElement.DeleteEntity(deprecatedSchema);


                // Reached only after the new entity is stored and the V1 entity removed; an
                // exception before the delete leaves the V1 entity on ProjectInfo and returns
                // null.
                Application.Instance.logMessage("ProjectDictionaryAccess.upgradeToVersion2014_0()." +
                    " Upgrade of V1 dictionary was successful.");

                return upgradedDict;
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("ProjectDictionaryAccess.upgradeToVersion2014_0()." +
                    " Unexpected Exception.", ex);
                return null;
            }
        }

        /// <summary>
        /// Static, so it is shared by all documents and instances: maps a document's PathName to
        /// the UniqueId of its dictionary DataStorage. Only documents with a non-blank path get
        /// entries.
        /// </summary>
        static Dictionary<string, string> s_projectDictionaryDataStorageGUIds =
            new Dictionary<string, string>();

        // Helper class for wrapping the storage operations
        class Storage
        {
            /// <summary>
            /// Without a DataStorage element, it starts from a blank entity of the current schema,
            /// so reads return false until something is written.
            /// </summary>
            public Storage(Document doc)
            {
                m_doc = doc;

                Schema storageSchema = getOrCreateDictionarySchema();
                m_storage = getProjectDictionaryDataStorage(m_doc, storageSchema);

                if (m_storage != null)
                    m_entity = m_storage.GetEntity(storageSchema);
                if (m_entity == null)
                    m_entity = new Entity(storageSchema.GUID);
            }

            public void remove<T>(String entryId)
            {
                IDictionary<String, T> dataMap = getOrCreateDataMap<T>();

                // Writes back only when the key was present, so removing a missing key leaves the
                // document untouched.
                if (dataMap.Remove(entryId))
                {
                    writeDataMapToEntity(dataMap);
                    writeDataToStorage();
                }
            }

            public bool read<T>(String entryId, out T value)
            {
                IDictionary<String, T> dataMap = getOrCreateDataMap<T>();

                // Reading never creates DataStorage or changes the document; a missing key returns
                // false with value set to default(T).
                return dataMap.TryGetValue(entryId, out value);
            }

            public void write<T>(String entryId, T value)
            {
                IDictionary<String, T> dataMap = getOrCreateDataMap<T>();

                // The indexer adds or overwrites. Example: write("k", 3) followed by write("k", 5)
                // leaves a single int entry k = 5.
                dataMap[entryId] = value;

                // The updated map is set back on the entity, and the entity onto the DataStorage
                // element, which writes the change into the document.
                writeDataMapToEntity(dataMap);
                writeDataToStorage();
            }

            private Document m_doc;
            private DataStorage m_storage;
            private Entity m_entity;

            /// <summary>
            /// The field name and unit are both derived from T, so T must be one of the nine types
            /// the schema declares fields for.
            /// </summary>
            private IDictionary<String, T> getOrCreateDataMap<T>()
            {
                String dataMapFieldName = getGeneralDictionaryFieldName(typeof(T));
                ForgeTypeId unitTypeId = getDisplayUnitTypeForType<T>();
                return m_entity.Get<IDictionary<String, T>>(dataMapFieldName, unitTypeId);
            }

            private void writeDataMapToEntity<T>(IDictionary<String, T> map)
            {
                String dataMapFieldName = getGeneralDictionaryFieldName(typeof(T));
                ForgeTypeId unitTypeId = getDisplayUnitTypeForType<T>();
                m_entity.Set<IDictionary<String, T>>(dataMapFieldName, map, unitTypeId);
            }

            private void writeDataToStorage()
            {
                if (m_storage == null)
                {
                    // The first write to a document without a dictionary creates its DataStorage
                    // element; the UniqueId is cached only for saved documents.
                    m_storage = DataStorage.Create(m_doc);

                    if (!String.IsNullOrWhiteSpace(m_doc.PathName))
                        s_projectDictionaryDataStorageGUIds[m_doc.PathName] = m_storage.UniqueId;
                }

                m_storage.SetEntity(m_entity);
            }

            private static ForgeTypeId getDisplayUnitTypeForType<T>()
            {
                // Other types get an empty ForgeTypeId, matching fields declared without a spec.
                ForgeTypeId unitTypeId = new ForgeTypeId();
                if ((typeof(T) == typeof(double)) ||
                    (typeof(T) == typeof(XYZ)) ||
                    (typeof(T) == typeof(UV)))
                    unitTypeId = UnitTypeId.Custom;
                return unitTypeId;
            }
        }
    }
}
