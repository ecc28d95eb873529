using System.Collections.Generic;                 // HashSet, List, KeyValuePair
using System.Globalization;                       // CultureInfo
using System.Linq;                                // SkipWhile
using System.Text;                                // StringBuilder
using System.Text.Json;                           // JsonElement
using Newtonsoft.Json.Linq;                       // JValue

namespace Platform.Receipts.Primitives.Documents;

/// <summary>
/// Normalization and accessors for order and table identities carried as RECEIPT properties.
/// </summary>
public static class OrderRequisites
{
    // Label words that can prefix an order or table number.
    private static readonly HashSet<string> LabelWords = new(StringComparer.Ordinal)
    {
        // Russian
        "заказ", "заказа", "стол", "стола", "номер",
        // Kazakh
        "кесте", "тапсырыс", "нөмірі",
        // English
        "order", "table", "no", "nr"
    };

    /// <summary>
    /// Normalizes an order or table identity for comparison across documents: trims it, drops
    /// the label words a human prefix it with, drops leading zeros, and lower-cases it.
    /// Letters are kept — table numbers are often codes such as "Т-05".
    /// </summary>
    public static string? Normalize(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;

        // Split into words, dropping everything that is not a letter or a digit ("№", ".", "-",
        // spaces) but remembering where the words were, so label words can be recognized.
        var words = new List<string>();
        var word = new StringBuilder();
        foreach (var c in value)
        {
            if (char.IsLetterOrDigit(c))
            {
                word.Append(char.ToLowerInvariant(c));
                continue;
            }
            if (word.Length > 0) { words.Add(word.ToString()); word.Clear(); }
        }
        if (word.Length > 0) words.Add(word.ToString());

        // Only leading label words are dropped, and the rest are joined without a separator: "Стол
        // № 05" gives "05", and "Т-05" gives "т05".
        var identity = string.Concat(words.SkipWhile(LabelWords.Contains));
        // Input made only of label words or punctuation, such as "Заказ №", carries no identity.
        if (identity.Length == 0) return null;

        // Only zeros before the first character go, so "т05" keeps its zero. An all-zero identity
        // becomes "0" rather than empty.
        var trimmed = identity.TrimStart('0');
        return trimmed.Length == 0 ? "0" : trimmed;
    }

    /// <summary>The normalized order number, or <c>null</c> when the properties do not carry one.</summary>
    public static string? ReadOrderNumber(IReadOnlyDictionary<string, object?>? properties)
        => Normalize(ReadText(properties, PropertyNames.UniversalInline.OrderNumber));

    /// <summary>The normalized table number, or <c>null</c> when the properties do not carry one.</summary>
    public static string? ReadTableNumber(IReadOnlyDictionary<string, object?>? properties)
        => Normalize(ReadText(properties, PropertyNames.UniversalInline.TableNumber));

    /// <summary>
    /// An order identity held in the properties, as text: strings and numbers arrive directly,
    /// as <c>JValue</c>, or as <see cref="System.Text.Json.JsonElement"/>.
    /// </summary>
    public static string? ReadText(IReadOnlyDictionary<string, object?>? properties, string key)
    {
        // Key lookup ignores case. A missing key yields a default pair whose Value is null.
        var raw = properties?.FirstOrDefault(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
        // Numbers use the invariant culture so the separator is always ".". Unlike
        // OriginalTotal.Read, unsupported kinds such as booleans return null instead of throwing.
        return raw switch
        {
            null => null,
            string s => s,
            long or int or decimal or double => Convert.ToString(raw, CultureInfo.InvariantCulture),
            JValue { Type: JTokenType.String or JTokenType.Integer or JTokenType.Float } jv
                => Convert.ToString(jv.Value, CultureInfo.InvariantCulture),
            JsonElement { ValueKind: JsonValueKind.String } je => je.GetString(),
            JsonElement { ValueKind: JsonValueKind.Number } je => je.GetRawText(),
            _ => null
        };
    }
}
