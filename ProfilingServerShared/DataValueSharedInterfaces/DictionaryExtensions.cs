using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DataValueSharedInterfaces
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Very similar to 'GetValueOrFallback', which works for IDictionary in general
        /// But here we have a different factory method when the key is not present
        /// </summary>
        public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> creator)
        {
            TValue valueFoundOrDefault;
            if (!dictionary.TryGetValue(key, out valueFoundOrDefault))
            {
                // We've got to create a new value for the given key

                valueFoundOrDefault = creator(key);

                // We save it so the next access finds it
                dictionary[key] = valueFoundOrDefault;
            }

            return valueFoundOrDefault;
        }

        /// <summary>
        /// Retrieve the value from the given key.
        /// If the key is not in the dictionary, return the provided fallback value.
        /// </summary>
        public static TValue GetValueOrFallback<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue fallback)
        {
            TValue result;

            bool wasKeyFound = dictionary.TryGetValue(key, out result);

            return wasKeyFound ? result : fallback;
        }

        public static Dictionary<TKey, TValue> Merge<TKey, TValue>(params Dictionary<TKey, TValue>[] dictionaries)
        {
            Dictionary<TKey, TValue> result = new Dictionary<TKey, TValue>();
            foreach (Dictionary<TKey, TValue> dictionary in dictionaries)
                foreach (KeyValuePair<TKey, TValue> x in dictionary)
                    result[x.Key] = x.Value;
            return result;
        }

        public static Dictionary<TKey, TValue> Merge<TKey, TValue>(this Dictionary<TKey, TValue> self, Dictionary<TKey, TValue> other)
        {
            return DictionaryExtensions.Merge(new Dictionary<TKey, TValue>[] { self, other });
        }

        /// <summary>
        /// Converts a non-generic dictionary into a generic one.
        /// </summary>
        public static Dictionary<TKey, TValue> ToGenericDictionary<TKey, TValue>(this IDictionary dict)
        {
            return dict.Cast<DictionaryEntry>()
                .ToDictionary<DictionaryEntry, TKey, TValue>
                (
                    de => (TKey)de.Key,
                    de => (TValue)de.Value
                );
        }

        public static bool DictionaryEquals<K, V>(IDictionary<K, V> d1, IDictionary<K, V> d2)
        {
            if (d1.Count != d2.Count)
                return false;
            foreach (var x in d1)
            {
                if (!d2.ContainsKey(x.Key))
                    return false;
                if (!object.Equals(d2[x.Key], x.Value))
                    return false;
            }
            return true;
        }
    }
}
