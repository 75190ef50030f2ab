using System.Collections.Generic;
using System.Linq;

namespace TelviTix.Device
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the key of the first entry whose value equals the given one, or the default key
        /// when there is none.
        /// </summary>
        public static TKey FindKeyByValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TValue value)
        {
            return dictionary.FirstOrDefault(entry => EqualityComparer<TValue>.Default.Equals(entry.Value, value)).Key;
        }
    }
}
