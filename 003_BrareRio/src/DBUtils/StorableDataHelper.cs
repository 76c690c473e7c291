using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BrareRio.DBUtils
{
/// <summary>
    /// Wrapper class to store and recover serializable classes using ExtensibleStorageAPI.
    /// Class T must have a default constructor.
    /// </summary>
    /// <typeparam name="T">Any serializable class that implements IStorableData</typeparam>
    public static class StorableDataHelper<T> where T : class, IStorableData, new()
    {
        /// <summary>
        /// Method to create the extensible storage schema for objects of type T in a Document
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private static Schema GetSchema(Document doc, T item)
        {
            try
            {
                Schema schema = Schema.Lookup(item.SchemaGUID);
                if (schema == null)
                {
                    string assembly_qualified_name;
                    if (item.Binder != null)
                    {
                        string assem;
                        item.Binder.BindToName(typeof(T), out assem, out assembly_qualified_name);
                    }
                    else
                    {
                        assembly_qualified_name = typeof(T).ToString();
                        
                    }
                    string storage_name = assembly_qualified_name.Replace('.', '_');

                    using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(doc, "Create Schema for class " + storage_name))
                    {
                        if (trans.Start() == TransactionStatus.Started)
                        {
                            SchemaBuilder sb = new SchemaBuilder(item.SchemaGUID);
                            sb.SetSchemaName(storage_name);
                            sb.SetReadAccessLevel(AccessLevel.Public);
                            sb.SetWriteAccessLevel(AccessLevel.Vendor);
                            sb.SetVendorId("SOFI");
                            FieldBuilder FB_name = sb.AddSimpleField("EntityName", typeof(string));
                            FB_name.SetDocumentation("The unique name of a design");
                            FieldBuilder FB_data = sb.AddArrayField("EntityData", typeof(byte));
                            FB_data.SetDocumentation("The binary serialized data of the class instance");
                            schema = sb.Finish();
                            trans.Commit();
                        }
                    }
                }
                return schema;

            }
            catch (System.Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
            return null;
        }
        
        /// <summary>
        /// Method to Serialize and Store a storable data object in a Revit Document. The item must implement the
        /// IStorableData interface and be serializable.
        /// </summary>
        /// <param name="doc">A Revit Document</param>
        /// <param name="item">An instance of a Storable Data class</param>
        /// <param name="schema">The corresponding schema</param>
        /// <returns>ElementId of the DataStorage Element</returns>
        private static ElementId Write(Document doc, T item, Schema schema, BinaryFormatter bf)
        {
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, item);
            ms.Position = 0;
            byte[] data = new byte[ms.Length];
            ms.Read(data, 0, (int)ms.Length);
            
            // retrieve the DataStorage element or create a new one if necessary
            DataStorage storage = null;
            // check if the corresponding storage element exists already
            if (item.ElementId > 0)
            {
                storage = doc.GetElement(new ElementId(item.ElementId)) as DataStorage;
            }
            if (storage == null)
            {
                // nothing found. Create a new DataStorage Element
                storage = DataStorage.Create(doc);
                item.ElementId = storage.Id.IntegerValue;
            }

            // Store the serialized item in the DataStorage Element
            storage.Name = item.GetType().FullName + "." + item.ElementName;
            Entity entity = storage.GetEntity(schema);
            // if the entity is not valid a new one has to be created
            if (entity?.Schema == null)
            {
                entity = new Entity(schema);
            }
            
            // store the name of the item in the entity
            entity.Set<string>("EntityName", item.ElementName);
            // store the serialized data of the item in the entity
            entity.Set<IList<byte>>("EntityData", data);
            storage.SetEntity(entity);

            return storage.Id;
        }

        /// <summary>
        /// Method to Serialize and Store a storable data object in a Revit Document. The item must implement the
        /// IStorableData interface and be serializable.
        /// </summary>
        /// <param name="doc">A Revit Document</param>
        /// <param name="item">An instance of a Storable Data class</param>
        /// <returns>ElementId of the DataStorage Element</returns>
        public static ElementId Write(Document doc, T item)
        {
            try
            {
                // load the extensible storage schema corresponding to the stored class
                Schema schema = GetSchema(doc, item);

                if (schema != null)
                {
                    string name = typeof(T).ToString();
                    using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(doc, "Store " + name))
                    {
                        if (trans.Start() == TransactionStatus.Started)
                        {
                            ElementId id = ElementId.InvalidElementId;
                            // check for deletion
                            if (item.ElementId < 0)
                            {
                                // we have a storage element that should be deleted
                                doc.Delete(new ElementId(-item.ElementId));
                            }
                            else
                            {
                                // initialize serialization
                                BinaryFormatter bf = new BinaryFormatter();
                                // set the assembly version free binder for serialization and deserialization
                                // you need to implement IStorableData to get this working for your custom classes
                                SerializationBinder binder = item.Binder;
                                if (binder != null)
                                {
                                    bf.Binder = binder;
                                }
                                else
                                {
                                    // use a default implementation 
                                    bf.Binder = new SerializationAssemblyRenameDefaultBinder<T>();
                                }
                                // store the binary serialized data in the Revit Document
                                id = Write(doc, item, schema, bf);
                            }


                            TransactionStatus status = trans.Commit();
                            if (status == TransactionStatus.Committed)
                            {
                                return id;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
            item.ElementId = ElementId.InvalidElementId.IntegerValue;
            return ElementId.InvalidElementId;
        }
        /// <summary>
        /// Method to Serialize and Store a list of storable data object in a Revit Document.
        /// All items must be of the same (or derived) type. All item classes must implement the
        /// IStorableData interface and be serializable.
        /// </summary>
        /// <param name="doc">A Revit Document</param>
        /// <param name="items">A list of instance of a Storable Data class</param>
        /// <returns>true if successful, else false</returns>
        public static bool Write(Document doc, List<T> items)
        {
            if (items == null || items.Count == 0)
            {
                return false;
            }

            try
            {
                // load the extensible storage schema corresponding to the stored class
                Schema schema = GetSchema(doc, items[0]);

                if (schema != null)
                {
                    string name = typeof(T).ToString();
                    using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(doc, "Store " + name))
                    {
                        if (trans.Start() == TransactionStatus.Started)
                        {
                            // initialize serialization
                            BinaryFormatter bf = new BinaryFormatter();
                            // set the assembly version free binder for serialization and deserialization
                            // you need to implement IStorableData to get this working for your custom classes
                            SerializationBinder binder = items[0].Binder;
                            if (binder != null)
                            {
                                bf.Binder = binder;
                            }
                            else
                            {
                                // use a default implementation 
                                bf.Binder = new SerializationAssemblyRenameDefaultBinder<T>();
                            }
                            foreach (T item in items)
                            {
                                // check for deletion
                                if (item.ElementId < 0)
                                {
                                    // we have a storage element that should be deleted
                                    doc.Delete(new ElementId(-item.ElementId));
                                }
                                else
                                {
                                    Write(doc, item, schema, bf);
                                }
                            }



                            TransactionStatus status = trans.Commit();
                            if (status == TransactionStatus.Committed)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
            return false;
        }
        /// <summary>
        /// Checks the data store for a stored variation of the item and overwrites it if the stored variation
        /// differs from the given item. Will create a new entry if the item has not been found in the data store.
        /// </summary>
        /// <param name="doc">A Revit document</param>
        /// <param name="item">An instance of a Storable Data class</param>
        /// <returns>true if the item has been written, else false</returns>
        public static bool WriteConditionally(Document doc, T item)
        {
            try
            {
                bool item_present = true;
                DataStorage storage = null;
                if (item.ElementId == ElementId.InvalidElementId.IntegerValue || item.ElementId <= 0)
                {
                    item_present = false;
                }
                else
                {
                    storage = doc.GetElement(new ElementId(item.ElementId)) as DataStorage;
                    if (storage == null)
                    {
                        item_present = false;
                    }
                }

                if (!item_present)
                {
                    return Write(doc, item) != ElementId.InvalidElementId;
                }
                // load the extensible storage schema corresponding to the stored class
                Schema schema = Schema.Lookup(item.SchemaGUID);
                if (schema == null)
                {
                    return false;
                }
                Entity entity = storage.GetEntity(schema);
                if (entity == null)
                {
                    return false;
                }

                // if the item is still present, check for changes
                string stored_md5 = null;
                try
                {
                    byte[] stored_data = entity.Get<IList<byte>>(schema.GetField("EntityData")).ToArray();
                    // initialize serialization
                    using (MemoryStream ms = new MemoryStream(stored_data))
                    {
                        ms.Position = 0;
                        BinaryFormatter bf = new BinaryFormatter();
                        // set the assembly version free binder for serialization and deserialization
                        // you need to implement IStorableData to get this working for your custom classes
                        SerializationBinder binder = item.Binder;
                        if (binder != null)
                        {
                            bf.Binder = binder;
                        }
                        else
                        {
                            // use a default implementation 
                            bf.Binder = new SerializationAssemblyRenameDefaultBinder<T>();
                        }

                        bf.Binder = new StorableDataTypeBinder<T>(bf.Binder);
                        T stored_obj = (T)bf.Deserialize(ms);
                        // the deserialized object does not have a valid element Id, but this is essential
                        // to compare the object with the serialized data. The ElementId _is_ part of the serialized data
                        stored_obj.ElementId = storage.Id.IntegerValue;
                        //get MD5 of this serialized instance
                        using (MemoryStream ms2 = new MemoryStream())
                        {
                            bf.Serialize(ms2, stored_obj);
                            byte[] bytes = ms2.ToArray();
                            stored_md5 = HashValueHelper.ComputeMD5HashValueString(bytes);
                        }
                    }
                }catch(System.NotSupportedException e)
                {
                    Debug.rvt_assert(false, e.Message);
                    return false;
                }
                // get hash value of the input item
                string imo_md5 = ComputeHashValue(item);
                if (!String.IsNullOrEmpty(imo_md5) && String.Compare(stored_md5,imo_md5) != 0)
                {
                    // if the values are different, we store the new variation
                    return Write(doc, item) != ElementId.InvalidElementId;
                }
            }
            catch (System.Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
            return false;
        }
        /// <summary>
        /// Method to read instance of type T from a Revit document. Will return a new default instance of T, if the
        /// item is not found or an exception occurs. Specifying the type T allows to correctly cast any nested lists and
        /// other containers.
        /// </summary>
        /// <param name="doc">The Revit document</param>
        /// <param name="itemName">The name of the desired instance</param>
        /// <returns>A new instance of type T that has been recovered from the Document</returns>
        public static T Read(Document doc, string itemName)
        {
            // create the default item that is returned if an error occurs
            T ret_val = new T();

            try
            {
                // verify that a schema for type T is present (we do not create any new data stores)
                Schema schema = Schema.Lookup(ret_val.SchemaGUID);
                if (schema != null)
                {
                    // filter for all DataStorage objects implementing the schema
                    ExtensibleStorageFilter esf = new ExtensibleStorageFilter(ret_val.SchemaGUID);
                    FilteredElementCollector collector = new FilteredElementCollector(doc);
                    IList<Element> storage_elements = collector.OfClass(typeof(DataStorage)).WherePasses(esf).ToElements();
                    if (storage_elements.IsNullOrEmpty())
                    {
                        return default(T);
                    }
                    // retrieve the entity containing the name and serialized data
                    foreach (Element elem in storage_elements)
                    {
                        Entity entity = elem.GetEntity(schema);
                        if (entity != null) {
                            string name = entity.Get<string>(schema.GetField("EntityName")) ?? string.Empty;
                            if (name.CompareTo(itemName) == 0)
                            {
                                byte[] data = entity.Get<IList<byte>>(schema.GetField("EntityData")).ToArray();
                                // initialize serialization
                                MemoryStream ms = new MemoryStream(data);
                                ms.Position = 0;
                                BinaryFormatter bf = new BinaryFormatter();
                                // set the assembly version free binder for serialization and deserialization
                                // you need to implement IStorableData to get this working for your custom classes
                                SerializationBinder binder = ret_val.Binder;
                                if (binder != null)
                                {
                                    bf.Binder = binder;
                                }
                                else
                                {
                                    // use a default implementation 
                                    bf.Binder = new SerializationAssemblyRenameDefaultBinder<T>();
                                }

                                bf.Binder = new StorableDataTypeBinder<T>(bf.Binder);
                                ret_val = (T)bf.Deserialize(ms);
                                ret_val.ElementId = elem.Id.IntegerValue;
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.rvt_assert(false, e.Message);
                return default(T);
            }
            return ret_val;
        }
        /// <summary>
        /// Method to read all instance of type T from a Revit document. Specifying the type T allows to correctly cast any nested lists and
        /// other containers.
        /// </summary>
        /// <param name="doc">The Revit document</param>
        /// <returns>A List of new instances of type T that have been recovered from the Document</returns>
        public static List<T> Read(Document doc)
        {
            List<T> items = new List<T>();

            T temp = new T();

            try
            {
                // verify that a schema for type T is present (we do not create any new data stores)
                Schema schema = Schema.Lookup(temp.SchemaGUID);
                if (schema != null)
                {
                    // filter for all DataStorage objects implementing the schema
                    ExtensibleStorageFilter esf = new ExtensibleStorageFilter(temp.SchemaGUID);
                    FilteredElementCollector collector = new FilteredElementCollector(doc);
                    IList<Element> storage_elements = collector.OfClass(typeof(DataStorage)).WherePasses(esf).ToElements();
                    if (storage_elements.IsNullOrEmpty() == false)
                    {
                        // retrieve the entities containing the serialized data
                        foreach (Element elem in storage_elements)
                        {
                            Entity entity = elem.GetEntity(schema);
                            if (entity != null)
                            {
                                byte[] data = entity.Get<IList<byte>>(schema.GetField("EntityData")).ToArray();
                                // initialize serialization
                                MemoryStream ms = new MemoryStream(data);
                                ms.Position = 0;
                                BinaryFormatter bf = new BinaryFormatter();
                                // set the assembly version free binder for serialization and deserialization
                                // you need to implement IStorableData to get this working for your custom classes
                                SerializationBinder binder = temp.Binder;
                                if (binder != null)
                                {
                                    bf.Binder = binder;
                                }
                                else
                                {
                                    // use a default implementation 
                                    bf.Binder = new SerializationAssemblyRenameDefaultBinder<T>();
                                }

                                bf.Binder = new StorableDataTypeBinder<T>(bf.Binder);
                                temp = (T)bf.Deserialize(ms);
                                temp.ElementId = elem.Id.IntegerValue;
                                if (temp != null)
                                {
                                    items.Add(temp);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
            
            return items;
        }
        /// <summary>
        /// Method to delete a stored data item from a Revit document.
        /// </summary>
        /// <param name="doc">The Revit Document</param>
        /// <param name="item">The storage data object to be deleted.
        /// Its ElementId-property determines if an element will be deleted in the Document.
        /// If successful it will be set to an invalid ElementId.</param>
        /// <returns>True if successful, else false</returns>
        public static bool Delete(Document doc, T item)
        {
            try
            {
                using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(doc, "Delete " + typeof(T).ToString()))
                {
                    if (trans.Start() == TransactionStatus.Started)
                    {
                        if (item.ElementId != ElementId.InvalidElementId.IntegerValue &&
                        item.ElementId != 0)
                        {
                            doc.Delete(new ElementId(Math.Abs(item.ElementId)));
                            item.ElementId = ElementId.InvalidElementId.IntegerValue;
                            if (trans.Commit() == TransactionStatus.Committed)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            trans.RollBack();
                        }
                    }
                }
            }
            catch(System.Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
            return false;
        }
        /// <summary>
        /// Method to delete a list of stored data items from a Revit document, in the caller's open transaction.
        /// </summary>
        /// <param name="doc">The Revit Document</param>
        /// <param name="items">The storage data objects to be deleted. Their ElementIds are set to an invalid ElementId.</param>
        /// <returns>True if successful, else false</returns>
        public static bool Delete(Document doc, List<T> items)
        {
            try
            {
                foreach (T item in items)
                {
                    doc.Delete(new ElementId(Math.Abs(item.ElementId)));
                    item.ElementId = ElementId.InvalidElementId.IntegerValue;
                }
                return true;
            }
            catch(System.Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
            return false;
        }
        /// <summary>
        /// Method to explore a Revit Element and check whether it is a storage element containing an object of type T 
        /// </summary>
        /// <param name="elem">The Element to be checked</param>
        /// <returns>True if the element is a storage element containing an instance of the slass specified by T,
        /// else false.</returns>
        public static bool Explore(Element elem)
        {
            try
            {
                DataStorage storage = elem as DataStorage;
                if (storage == null)
                {
                    return false;
                }
                T temp = new T();
                // verify that a schema for type T is present in the Revit document
                Schema schema = Schema.Lookup(temp.SchemaGUID);
                if (schema == null)
                {
                    return false;
                }

                return storage.GetEntity(schema) != null;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Computes the hash value of the current serialized object.
        /// This method does not store the object instance for later comparisons, but rather recreates the complete
        /// serialized instance. This method preserves information contained in nested lists and other containers because
        /// all necessary type information is present in the serialization-data.
        /// <remarks>
        /// Any type annotation of the object instance itself may wreak havoc this routine, because it depends on type
        /// information to preserve the hierarchical information in a nested list. If the item instance can not be matched
        /// to the corresponding type, the serialization can not determine what parts of the item instance are
        /// containers.
        /// </remarks>
        /// </summary>
        /// <param name="item">The Object instance</param>
        /// <returns>A string containing the hex representation of the MD5 hash value if successful, otherwise
        /// null</returns>
        public static string ComputeHashValue(T item)
        {
            string retVal = null;

            if (item == null)
            {
                return retVal;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                // set the assembly version free binder for serialization and deserialization
                // you need to implement IStorableData to get this working for your custom classes
                SerializationBinder binder = item.Binder;
                if (binder != null)
                {
                    bf.Binder = binder;
                }
                else
                {
                    // use a default implementation 
                    bf.Binder = new SerializationAssemblyRenameDefaultBinder<T>();
                }
                try {
                    bf.Serialize(ms, item);
                    byte[] bytes = ms.ToArray();
                    retVal = HashValueHelper.ComputeMD5HashValueString(bytes);
                }
                catch(System.NotSupportedException e)
                {
                    Debug.rvt_assert(false, e.Message);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Helper to compute the Hash Value of a collection of ***equally typed (!!!)*** storable data items
        /// </summary>
        /// <param name="items">The collection of items to be used in the hash</param>
        /// <returns>The Hash Value</returns>
        public static string ComputeHashValue(IEnumerable<T> items)
        {
            string retVal = null;

            BinaryFormatter bf = new BinaryFormatter();
            // set the assembly version free binder for serialization and deserialization
            // you need to implement IStorableData to get this working for your custom classes
            SerializationBinder binder = items.FirstOrDefault()?.Binder;
            if (binder != null)
            {
                bf.Binder = binder;
            }
            else
            {
                // use a default implementation 
                bf.Binder = new SerializationAssemblyRenameDefaultBinder<T>();
            }

            // iterate over thee filtered elements and check whether the entity data has changed
            IEnumerator<T> itemEnumerator = items.GetEnumerator();
            using (MemoryStream ms = new MemoryStream())
            {
                while (itemEnumerator.MoveNext())
                {
                    // add e.g. the lamella to the byte-stream
                    bf.Serialize(ms, itemEnumerator.Current);
                }
                byte[] bytes = ms.ToArray();
                retVal = HashValueHelper.ComputeMD5HashValueString(bytes);
            }

            return retVal;
        }
    }

    /// <summary>
    /// Class collecting some helper functions related to MD5 hash values
    /// </summary>
    public static class HashValueHelper
    {
        /// <summary>
        /// Computes the MD5-hash-string given a byte array.
        /// </summary>
        /// <param name="bytes">The byte array</param>
        /// <returns>A string containing the hex representation of the MD5 hash value</returns>
        public static string ComputeMD5HashValueString(byte[] bytes)
        {
            using (System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create())
            {
                // Compute the hash of the byte array.
                byte[] data = md5Hasher.ComputeHash(bytes);
                // Create a new Stringbuilder to collect the bytes
                // and create a string.
                System.Text.StringBuilder sb = new System.Text.StringBuilder(32/*2* number of bytes in MD5*/);

                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                data.ForEach(b => sb.Append(b.ToString("X2")));

                // Return the hexadecimal string.
                return sb.ToString();
            }
        }

        /// <summary>
        /// Computes the hash value of the current serialized object.
        /// This method does not store the object instance for later comparisons, but rather recreates the complete
        /// serialized instance. This method preserves information contained in nested lists and other containers because
        /// all necessary type information is present in the serialization-data.
        /// <remarks>
        /// Any type annotation of the object instance itself may wreak havoc this routine, because it depends on type
        /// information to preserve the hierarchical information in a nested list. If the item instance can not be matched
        /// to the corresponding type, the serialization can not determine what parts of the item instance are
        /// containers.
        /// </remarks>
        /// </summary>
        /// <param name="item">The Object instance</param>
        /// <returns>A string containing the hex representation of the MD5 hash value if successful, otherwise an
        /// empty string</returns>
        public  static string ComputeHashValue<T>(T item) where T : class
        {
            if (item == null || !item.GetType().IsSerializable)
            {
                return string.Empty;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                try
                {
                    bf.Serialize(ms, item);
                    byte[] bytes = ms.ToArray();
                    return ComputeMD5HashValueString(bytes);
                }
                catch(NotSupportedException e)
                {
                    Debug.rvt_assert(false, e.Message);
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Binds, through the given binder, only the types an instance of T holds: T or a class derived
    /// from it in its assembly, the types of their serialized fields, their element and generic
    /// argument types, the list or dictionary a generic collection interface holds, and for a
    /// dictionary its key comparer and pairs. Any other type in the stored data is refused, so
    /// reading the data of a document builds no other object.
    /// </summary>
    internal class StorableDataTypeBinder<T> : SerializationBinder
    {
        private readonly HashSet<Type> m_types = collect(typeof(T), new HashSet<Type>());
        private readonly SerializationBinder m_binder;

        public StorableDataTypeBinder(SerializationBinder binder)
        {
            m_binder = binder;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = m_binder.BindToType(assemblyName, typeName);
            if (type != null && type.IsSubclassOf(typeof(T)) && type.Assembly == typeof(T).Assembly)
            {
                collect(type, m_types);
            }
            if (type == null || !m_types.Contains(type))
            {
                throw new SerializationException("The data of " + typeof(T).FullName + " holds no " + typeName);
            }
            return type;
        }

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            m_binder.BindToName(serializedType, out assemblyName, out typeName);
        }

        private static HashSet<Type> collect(Type type, HashSet<Type> types)
        {
            if (!types.Add(type))
            {
                return types;
            }
            if (type.HasElementType)
            {
                collect(type.GetElementType(), types);
            }
            foreach (Type arg in type.GetGenericArguments())
            {
                collect(arg, types);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                Type[] args = type.GetGenericArguments();
                collect(typeof(EqualityComparer<>).MakeGenericType(args[0]).GetProperty("Default").GetValue(null).GetType(), types);
                collect(typeof(KeyValuePair<,>).MakeGenericType(args), types);
            }
            if (type.IsInterface && type.IsGenericType && type.GetGenericArguments().Length <= 2)
            {
                Type[] args = type.GetGenericArguments();
                Type collection = (args.Length == 1 ? typeof(List<>) : typeof(Dictionary<,>)).MakeGenericType(args);
                if (type.IsAssignableFrom(collection))
                {
                    collect(collection, types);
                }
            }
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (System.Reflection.FieldInfo field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (!field.IsNotSerialized)
                    {
                        collect(field.FieldType, types);
                    }
                }
            }
            return types;
        }
    }
}
