using System.Collections.Generic;

namespace BrareRio.Analysis
{
    public static class DictionaryExtensions
    {
        /// <summary>The value stored under the key; a new value is created and stored when the key is missing.</summary>
        public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
        {
            if (!dictionary.TryGetValue(key, out TValue value))
            {
                value = new TValue();
                dictionary[key] = value;
            }
            return value;
        }
    }
}
