using System;
using System.Collections.Generic;

namespace BrareRio.Analysis
{
    /// <summary>
    /// used as base class to be written onto dat file.
    /// any public field or property can be used
    /// </summary>
    [Serializable()]
    public class InputRecord : IDatInputRecord
    {
        /// <summary>
        /// Static fields are not serialized, so NonSerialized has no effect here. The static cache
        /// lives on InputRecord itself and keeps one dictionary per derived type.
        /// </summary>
        [NonSerialized]
        protected static Dictionary<Type, Dictionary<string, (string, string, string)>> _attrDict = new Dictionary<Type, Dictionary<string, (string, string, string)>>();

        public Dictionary<string, (string, string, string)> AttributeDictionary
        {
            get {
                if (!_attrDict.ContainsKey(GetType()))
                    _attrDict[GetType()] = DatItemAttribute.InitAttributeDictionary(GetType());
                return _attrDict[GetType()];
            }
        }

    }
}
