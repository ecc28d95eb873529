/*
 * Multi-key lookups on read-only dictionaries: the value of the first key present, or whether
 * every key is present.
 */
namespace Platform.Receipts.Primitives;

public static class DictionaryExtensions
{
    /// <summary>
    /// Keys are tried in the given order, and no keys or no match yields default(TValue).
    /// </summary>
    public static TValue? GetValueOrDefaultCascade<TKey, TValue>(
        this IReadOnlyDictionary<TKey, TValue> dictionary,
        params TKey[] keys)
    {
        foreach (var key in keys)
        {
            if (dictionary.TryGetValue(key, out var value))
                return value;
        }

        return default;
    }

    public static bool ContainsKeys<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, params TKey[] keys)
    {
        foreach (var key in keys)
        {
            if (!dictionary.ContainsKey(key))
                return false;
        }

        return true;
    }
}
