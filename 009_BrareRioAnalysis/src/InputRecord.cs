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
        /// lives on InputRecord itself and is therefore shared by all derived types: the first type
        /// that reads it fixes its content.
        /// </summary>
        [NonSerialized]
        protected static Dictionary<string, (string, string, string)> _attrDict = null;

        public Dictionary<string, (string, string, string)> AttributeDictionary
        {
            get {
                if (_attrDict == null)
                    _attrDict = DatItemAttribute.InitAttributeDictionary(GetType());
                return _attrDict;
            }
        }

    }
}
