using System.Collections.Concurrent;

namespace Oblatix.CyveTor.Shared;

public static class ConcurrentDictionaryExtensions
{
    /// <summary>
    /// Removes each entry only while its key still holds the same value.
    /// </summary>
    public static void RemoveRange<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items)
        where TKey : notnull
    {
        foreach (var item in items) dictionary.TryRemove(item);
    }
}
