/*
 * Lookup helpers for non-generic and generic dictionaries that return a fallback instead of
 * throwing on a missing key, plus a KeyValuePair deconstructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Gallelio.InspectR.Extensions {
    public static class DictionaryExtensions {
        public static bool TryGetValue(this IDictionary dictionary, object key, out object value) {
            // Does two lookups, Contains and then the indexer; a key stored with a null value
            // yields true and null.
            if (!dictionary.Contains(key)) {
                value = default;
                return false;
            }
            value = dictionary[key];
            return true;
        }

        public static bool TryGetValueAs<T>(this IDictionary dictionary, object key, out T value) {
            // A null or wrongly typed value fails the is-T test, so it returns false just like a
            // missing key.
            if (dictionary.TryGetValue(key, out object temp) && temp is T asType) {
                value = asType;
                return true;
            }
            value = default;
            return false;
        }

        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
            => !dictionary.ContainsKey(key)
                ? defaultValue
                : dictionary[key];

        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, object> dictionary, TKey key, TValue defaultValue = default) {
            if (!dictionary.ContainsKey(key)) {
                return defaultValue;
            }

            object value = dictionary[key];
            // A stored value of another type falls back to defaultValue instead of throwing.
            return value is TValue valueAs ? valueAs : defaultValue;
        }

        /// <summary>
        /// Lets foreach (var (key, value) in dict) deconstruct each entry.
        /// </summary>
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> keyValuePair, out TKey key
                                                                                                 , out TValue value) {
            key = keyValuePair.Key;
            value = keyValuePair.Value;
        }
    }
}
