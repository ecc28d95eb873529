/*
 * Keeps a receipt's original total as an optional integer entry in a case-insensitive property
 * dictionary. Apply writes the entry only when the original differs from the total. Read accepts
 * plain numbers and Newtonsoft or System.Text.Json values. Of falls back to the total when nothing
 * is stored.
 */
using System.Collections.Generic;          // IReadOnlyDictionary, Dictionary, IEnumerable
using System.Linq;                         // FirstOrDefault, Any
using System.Text.Json;                    // JsonValueKind, JsonElement
using Newtonsoft.Json.Linq;                // JValue, JTokenType
namespace Platform.Receipts.Primitives.Documents.Modifiers;

public static class OriginalTotal
{
    public static IReadOnlyDictionary<string, object> Apply(IReadOnlyDictionary<string, object> properties, long original, long total)
    {
        var key = PropertyNames.UniversalInline.OriginalTotal;
        var hasKey = properties?.Keys.Any(x => string.Equals(x, key, StringComparison.OrdinalIgnoreCase)) ?? false;

        // Nothing to add or remove, so the same instance is returned, including a null one.
        if (original == total && hasKey == false) return properties;

        // The case-insensitive copy lets Remove drop the key whatever casing it was stored under.
        var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var (name, value) in properties ?? new Dictionary<string, object>()) result[name] = value;

        result.Remove(key);

        // For original 1000 and total 900, 1000 is stored; equal values leave the key absent, so
        // Of returns the total.
        if (original != total) result.Add(key, original);

        return result;
    }    
    
    public static long? Read(IReadOnlyDictionary<string, object>? properties)
    {   
        
        var key = PropertyNames.UniversalInline.OriginalTotal;
        var raw = properties?.FirstOrDefault(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value;

        switch (raw)
        {
            case null:
                return null;
            case long l: 
                return l;
            case int i: 
                return i;
            case decimal d when d == decimal.Truncate(d): 
                // tolerate 1893900.0m — a whole decimal converts exactly
                return (long)d;
            // Only whole values pass; 5.5 falls through to the FormatException.
            case double n when n == Math.Truncate(n): 
                return (long)n;
            // Two JSON trees could carry it:
            case JValue v when v.Type == JTokenType.Integer:
                return v.Value<long>();                    // Newtonsoft
            case JsonElement { ValueKind: JsonValueKind.Number } j when j.TryGetInt64(out var l2):
                return l2;                                 // System.Text.Json
        }

        // Here raw is not null, because the null case already returned.
        throw new FormatException($"Property '{key}' is {raw} ({raw.GetType().Name}), not an integer amount.");
    }

    public static long Of(IReadOnlyDictionary<string, object>? properties, long total)
        => Read(properties) ?? total;

}
