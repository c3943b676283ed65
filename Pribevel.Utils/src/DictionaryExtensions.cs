using System;
using System.Collections.Generic;

namespace Pribevel.Utils
{
    /// <summary>
    /// Dictionary helpers that skip, instead of throwing on, a key that is already there or
    /// missing.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Keeps the existing value when the key is already present.
        /// </summary>
        public static void AddIfNotExists<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, value);
            }
        }

        /// <summary>
        /// Adds nothing for a null or empty value; an existing key is kept.
        /// </summary>
        public static void AddIfNotNullOrEmpty(this IDictionary<string, string> dictionary, string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                dictionary.AddIfNotExists(key, value);
            }
        }

        /// <summary>
        /// Adds the value as text; nothing for null. An existing key is kept.
        /// </summary>
        public static void AddIfNotNull<T>(this IDictionary<string, string> dictionary, string key, T? value) where T : struct
        {
            if (value.HasValue)
            {
                dictionary.AddIfNotExists(key, value.Value.ToString());
            }
        }

        public static void RemoveIfExists<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary.Remove(key);
            }
        }

        /// <summary>
        /// The value under the key, or the fallback's result when the key is missing.
        /// </summary>
        public static TValue SafeGet<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> fallback)
        {
            return dictionary.TryGetValue(key, out var value) ? value : fallback();
        }
    }
}
