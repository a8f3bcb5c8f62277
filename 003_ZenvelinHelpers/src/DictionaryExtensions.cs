/*
 * Two IDictionary helpers. AddOrUpdate writes through the indexer, which adds a missing key or
 * replaces an existing value, and GetOrDefault returns defaultValue when TryGetValue finds no key.
 */
using System.Collections.Generic;

namespace Zenvelin.Helpers
{
    public static class DictionaryExtensions
    {
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
