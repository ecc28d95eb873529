/*
 * Case-tolerant JSON property lookups that return a default JsonElement, whose ValueKind is
 * Undefined, instead of throwing when nothing matches.
 */
using System.Text.Json;

namespace Platform.Receipts.Primitives;

public static class JsonElementExtensions
{
    /// <summary>
    /// Tries the names in order on this one level and returns the first match. A non-object element
    /// or no match gives default.
    /// </summary>
    public static JsonElement GetPropertyByNameVariants(this JsonElement element,
        params string[] propertyNames)
    {
        var success = false;
        foreach (var name in propertyNames)
        {
            if (
                element.ValueKind == JsonValueKind.Object
                && element.TryGetProperty(name, out var value)
            )
            {
                element = value;
                success = true;
                break;
            }
        }

        return success ? element : default;
    }

    /// <summary>
    /// Descends one level per step, taking the first variant found there. If any step misses, the
    /// whole walk returns default; with no steps, the element itself is returned.
    /// </summary>
    public static JsonElement TryWalkPropertiesWithNameVariants(this JsonElement element, 
        params string[][] propertiesWithVariants)
    {
        foreach (var variants in propertiesWithVariants)
        {
            var success = false;
            foreach (var name in variants)
            {
                if (
                    element.ValueKind == JsonValueKind.Object
                    && element.TryGetProperty(name, out var value)
                )
                {
                    element = value;
                    success = true;
                    break;
                }
            }

            if (!success)
                return default;
        }
        return element;
    }
}
