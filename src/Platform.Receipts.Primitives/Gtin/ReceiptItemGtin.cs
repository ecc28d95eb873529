/*
 * Parses a receipt JSON body and, for each entry of its items array, extracts a GTIN and serial
 * number pair keyed by zero-based position. Each item is probed by a fixed, ordered list of
 * ItemSearch lookups over different nested layouts. The first lookup that finds any value wins,
 * and an item with no match gets two nulls.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Platform.Receipts.Primitives.Gtin;

public sealed class ReceiptItemGtin
{
    private readonly JsonElement _body;

    public ReceiptItemGtin(string rawBody)
    {
        _body = JsonSerializer.Deserialize<JsonElement>(rawBody);
    }

    public ReceiptItemGtin(JsonNode specifier)
    {
        _body = JsonSerializer.Deserialize<JsonElement>(specifier.ToJsonString());
    }

    public IReadOnlyCollection<(int Position, ReceiptItemProperties ItemProperties)> GetToPosition()
    {
        var itemsCollection = _body.GetPropertyByNameVariants("items", "Items");

        // A missing items property yields an empty result rather than an error.
        if (itemsCollection.ValueKind is JsonValueKind.Undefined)
            return Array.Empty<(int, ReceiptItemProperties)>();

        return itemsCollection.EnumerateArray()
            .Select((item, position) =>
            {
                // Order matters: an earlier layout that yields only a GTIN hides a serial number
                // that a later layout would find. Every search lists the GTIN property first and
                // the serial second, which GetItemInfo relies on.
                var itemSearches = new IItemSearch[]
                {
                    new ItemSearch(item, new[] { "productCode" }, new[] { "gtin", "sernum" }),
                    new ItemSearch(item, new[] { "productCode", "ean13" }, new[] { "gtin", "sernum" }),
                    new ItemSearch(item, new[] { "markCode" }, new[] { "gtin", "sn" }),
                    new ItemSearch(item, new[] { "productCodeNew", "ean13" }, new[] { "gtin", "sernum" }),
                    new ItemSearch(item, new[] { "productCodeNew", "gs1m" }, new[] { "gtin", "sernum" }),
                    new ItemSearch(item, new[] { "productCodeNew", "kmk" }, new[] { "gtin", "sernum" }),
                    new ItemSearch(item, Array.Empty<string>(), new[] { "gtin", "serialNumber" })
                };

                return (position, GetItemInfo(itemSearches));
            })
            .ToArray();
    }

    private ReceiptItemProperties GetItemInfo(IItemSearch[] itemSearches)
    {
        foreach (var search in itemSearches)
        {
            var receiptItemInfo = search.Get().ToArray();

            if (
                receiptItemInfo.Any(x => x.Value is not null)
            )
            {
                // For {"markCode":{"gtin":"1","sn":"2"}} the first two searches find nothing and
                // the third yields ("1","2").
                return new ReceiptItemProperties(receiptItemInfo[0].Value, receiptItemInfo[1].Value);
            }
        }

        return new ReceiptItemProperties(null, null);
    }
}
