/*
 * Stores, as serializable document data, the action id each load nature is mapped to, keyed by a
 * string built from the nature. ActionMappingCmd reads it to prefill the dialog rows, then calls
 * AddMapping for every row before writing it back.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    [Serializable()]
    public class MappedBrarerioLoadNatureDictionary : IStorableData
    {
        static private readonly Guid _schemaGuid = new Guid("44CA6335-9534-448E-98FD-5CD9D9D6D5FE");

        public MappedBrarerioLoadNatureDictionary()
        {
        }

        public Guid SchemaGUID
        {
            get { return _schemaGuid; }
        }

        private int _element_id;

        public int ElementId
        {
            get { return _element_id; }
            set { _element_id = value; }
        }

        public string ElementName
        {
            get { return "LoadNatureMappingDictionary"; }
        }

        public System.Runtime.Serialization.SerializationBinder Binder
        {
            get { return null; }
        }

        private Dictionary<String, String> _items = new Dictionary<String, String>();

        /// <summary>
        /// Natures in a linked document get the document title appended, so the same UniqueId from
        /// two links maps separately: UniqueId U in a link titled Deck gives the key U:Deck, while
        /// in the host document the key is just U.
        /// </summary>
        public static string CreateNatureKey(LoadNature nature)
        {
            string key = "";
            if (nature.Document.IsLinked)
            {
                key = nature.UniqueId + ":" + nature.Document.Title;
            }
            else
            {
                key = nature.UniqueId;
            }
            return key;
        }

        public string GetMappedBrarerioAction(LoadNature nature)
        {
            string action_name = String.Empty;
            if (nature != null)
            {
                string nature_key = CreateNatureKey(nature);
                // On a miss, TryGetValue sets action_name to null, so an unmapped nature returns
                // null; only a null nature returns the empty string.
                _items.TryGetValue(nature_key, out action_name);
            }

            return action_name;
        }

        public void AddMapping(LoadNature nature, string brarerio_action)
        {
            var nature_key = CreateNatureKey(nature);
            // A null or empty action removes the nature's entry, so clearing a row in the dialog
            // deletes its mapping.
            if (string.IsNullOrEmpty(brarerio_action))
            {
                if (_items.ContainsKey(nature_key))
                {
                    _items.Remove(nature_key);
                }
                return;
            }

            string current_action = string.Empty;
            if (_items.TryGetValue(nature_key, out current_action))
            {
                if (!string.Equals(current_action, brarerio_action))
                {
                    _items[nature_key] = brarerio_action;
                }
            }
            else
            {
                _items[nature_key] = brarerio_action;
            }
        }
    }
}
