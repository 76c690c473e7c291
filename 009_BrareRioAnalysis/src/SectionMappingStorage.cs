/*
 * Holds a mapping from string keys to pairs of start and end section numbers, kept as serializable
 * document data with its own schema id and element name. BrarerioSectionReference compares by its
 * two numbers, and AddMapping uses that comparison to decide whether to replace an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime;
using System.Runtime.Serialization;

using Autodesk.Revit.DB;

using Microsoft.Win32;

using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    [Serializable()]
    public class BrarerioSectionReference : IEquatable<BrarerioSectionReference>
    {
        public int BrarerioSectionNumberStart;
        public int BrarerioSectionNumberEnd;

        public bool Equals(BrarerioSectionReference other)
        {
            return
            (
                BrarerioSectionNumberStart == other.BrarerioSectionNumberStart &&
                BrarerioSectionNumberEnd == other.BrarerioSectionNumberEnd
            );
        }

        /// <summary>
        /// Runs before the stored fields are read during deserialization, so a field missing from
        /// the stored data stays 0.
        /// </summary>
        [OnDeserializing]
        void SetDefaults(StreamingContext sc)
        {
            BrarerioSectionNumberStart = 0;
            BrarerioSectionNumberEnd = 0;
        }
    }

    [Serializable()]
    public class MappedBrarerioSectionDictionary : IStorableData
    {
        static private readonly Guid _schemaGuid = new Guid("483F65CC-497B-46E0-873F-AA8E5710609D");

        private int _element_id;
        private Dictionary<String, BrarerioSectionReference> _items = new Dictionary<String, BrarerioSectionReference>();

        public Guid SchemaGUID
        {
            get { return _schemaGuid; }
        }

        public int ElementId
        {
            get { return _element_id; }
            set { _element_id = value; }
        }

        public string ElementName
        {
            get { return "MappingDictionary"; }
        }

        public System.Runtime.Serialization.SerializationBinder Binder
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it alter this object's mappings
        /// directly.
        /// </summary>
        public Dictionary<String, BrarerioSectionReference> Items
        {
            get { return _items; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public void Remove( String key )
        {
            _items.Remove(key);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool ContainsKey( String key )
        {
            return _items.ContainsKey(key);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing key; ContainsKey can check first.
        /// </summary>
        public BrarerioSectionReference this[string key]
        {
            get { return _items[key]; }
        }

        /// <summary>
        /// An equal reference leaves the stored instance in place; a different one, or a new key,
        /// stores the passed object itself, so later changes to that object show up in the mapping.
        /// </summary>
        public void AddMapping(String material_key, BrarerioSectionReference value)
        {
            BrarerioSectionReference current_material = null;
            if (_items.TryGetValue(material_key, out current_material))
            {
                if (!current_material.Equals(value))
                {
                    _items[material_key] = value;
                }
            }
            else
            {
                _items[material_key] = value;
            }
        }


    }
}
