using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Marked [Serializable], so private field names are part of the stored form. Renaming them
    /// breaks reading data that is already stored.
    /// </summary>
    [Serializable]
    public class MappedBrarerioMaterialDictionary : DBUtils.IStorableData
    {
        // Revit Schema GUID
        static readonly Guid _schemaGuid = new Guid( "DF8D82DF-18AA-456D-851B-6AFB801DD9B9" );
        int _element_id = 0;

        /// <summary>
        /// Identifies the Revit schema. Stored data is found under it only while the GUID stays the
        /// same.
        /// </summary>
        public Guid SchemaGUID { get { return _schemaGuid; } }
        public int ElementId { get { return _element_id; } set { _element_id = value; } }
        /// <summary>
        /// A fixed name under which the dictionary is stored.
        /// </summary>
        public string ElementName { get { return "MaterialMappingDictionary"; } }
        public System.Runtime.Serialization.SerializationBinder Binder { get { return null; } }

        Dictionary<string, int> _items = new Dictionary<string, int>();
        KeyValuePair<string, int> _reinforcement_material = new KeyValuePair<string, int>( string.Empty, 0 );

        /// <summary>
        /// Returns the live dictionary, so callers can change it without going through AddMapping.
        /// </summary>
        public Dictionary<string, int> Items { get { return _items; } }

        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public void Remove( string key )
        {
            // Removing a key that is not present does nothing.
            _items.Remove( key );
        }

        public bool ContainsKey( string key )
        {
            return _items.ContainsKey( key );
        }

        public int this[string key]
        {
            get
            {
                // Throws KeyNotFoundException for unknown keys, so check ContainsKey first.
                return _items[key];
            }
        }

        /// <summary>
        /// Stores the mapping between a Brarerio material and a Revit material. 
        /// This does only apply for those material that are defined in the Steel, Concrete, 
        /// Timber or Aluminium catalogues and not for materials that are defined in a top sheet!
        /// </summary>
        /// <param name="material_key">Revit material with catalogue identifier, 
        /// e.g. EC3:S235JR, EC2:C35/45,...</param>
        /// <param name="brarerio_mat_number">Brarerio material number</param>
        public void AddMapping( string material_key, int brarerio_mat_number )
        {
            int numb = 0;
            // Adds or overwrites. For example, "EC3:S235JR" with 4 stores 4 whatever was there
            // before. Keys compare case-sensitively.
            if ( _items.TryGetValue( material_key, out numb ) )
            {
                if ( brarerio_mat_number != numb )
                {
                    _items[material_key] = brarerio_mat_number;
                }
            }
            else
            {
                _items[material_key] = brarerio_mat_number;
            }
        }

        /// <summary>
        /// Removes the material mappings; the reinforcement material stays, so its row is still
        /// recognized by its key.
        /// </summary>
        public void ClearMappings()
        {
            _items.Clear();
        }

        public KeyValuePair<string, int> ReinforcementMaterial
        {
            get
            {
                return _reinforcement_material;
            }
            set
            {
                // Replaces the pair as a whole.
                _reinforcement_material = value;
            }
        }
    }
}
