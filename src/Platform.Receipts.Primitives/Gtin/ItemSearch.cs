/*
 * Reads named target properties from one receipt item element. It walks a nested path and then the
 * target, trying each step with a lower-case and an upper-case first letter.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Platform.Receipts.Primitives.Gtin;

internal sealed class ItemSearch : IItemSearch
{
    private readonly JsonElement _receiptItem;
    private readonly string[] _path;
    private readonly string[] _targetProperties;

    public ItemSearch(JsonElement receiptItem, string[] path, string[] targetProperties)
    {
        _receiptItem = receiptItem;
        _path = path;
        _targetProperties = targetProperties;
    }

    /// <summary>
    /// Returns one pair per target property, in constructor order, with null for any value not
    /// found.
    /// </summary>
    public IReadOnlyCollection<(string TargetProperty, string? Value)> Get()
    {
        return _targetProperties.Select(prop => (prop, GetPropertyValue(prop))).ToArray();
    }

    private string? GetPropertyValue(string targetProperty)
    {
        var fullPath = GetFullPath(targetProperty);
        var targetItem = _receiptItem.TryWalkPropertiesWithNameVariants(fullPath);

        // Strings are trimmed, and numbers must fit GetUInt64's unsigned 64-bit range. A missing
        // value or any other kind gives null.
        return targetItem.ValueKind switch
        {
            JsonValueKind.String => targetItem.GetString().Trim(),
            JsonValueKind.Number => targetItem.GetUInt64().ToString().Trim(),
            _ => null
        };
    }

    /// <summary>
    /// For path ["productCode"] and target "gtin" this gives [[productCode, ProductCode], [gtin,
    /// Gtin]]. An empty path leaves only the target step.
    /// </summary>
    private string[][] GetFullPath(string targetProperty)
    {
        var nestedProperties = _path.Select(x => new[] { FirstCharToLower(x), FirstCharToUpper(x) }).ToArray();

        // is always in the end
        var propertyWithVariants = new[] { FirstCharToLower(targetProperty), FirstCharToUpper(targetProperty) };

        var fullPath = new List<string[]>(nestedProperties);
        fullPath.Add(propertyWithVariants);

        return fullPath.ToArray();
    }

    private static string FirstCharToUpper(string input) =>
        string.Concat(input[0].ToString().ToUpper(), input.AsSpan(1));

    private static string FirstCharToLower(string input) =>
        string.Concat(input[0].ToString().ToLower(), input.AsSpan(1));
}
