using Core.Contracts.Receipt;
using Newtonsoft.Json;
using Platform.Receipts.Primitives.Documents.Json;
using System.Collections.Immutable;


namespace Platform.Receipts.Primitives.Documents;


/// <summary>
/// Represents a document item source that can be sent to a service provider.
/// </summary>
/// <param name="Name"> An available name of an item. </param>
/// <param name="TotalModifier"> Minor units of item's total price. </param>
/// <param name="Total"> Total minor units of item's price. </param>
/// <param name="Quantity"> Quantity of units, e.g. 1.300Kg, 4.89L, 1pcs etc. </param>
/// <param name="Price"> Price per item unit, i.e. quantity. </param>
/// <param name="Properties"> Service specific item's properties and additional information. </param>
public record DocumentItem(
    string Name,
    long? TotalModifier,
    long Total,
    decimal? Quantity,
    long? Price,
    [property: JsonConverter(typeof(NsJsonPropertiesConverter))]
    IReadOnlyDictionary<string, object?> Properties)
{
    public static DocumentItem FromRussianFnsReceiptItem(ReceiptItem receiptItem)
    {
        // A valid float quantity is widened to decimal; an invalid one is replaced by the derived
        // value.
        var quantity = IsQuantityValid(receiptItem.Price, receiptItem.Quantity, receiptItem.Sum)
            ? receiptItem.Quantity is {} q ? (decimal)q : (decimal?)null
            : DeriveQuantity(receiptItem.Sum, receiptItem.Price);

        // Null properties are dropped, so absent keys mean missing values.
        return new DocumentItem(
            receiptItem.Name,
            null,
            receiptItem.Sum,
            quantity,
            receiptItem.Price,
            new Dictionary<string, object?>
            {
                [PropertyNames.RussianFns.ItemBarcode] = receiptItem.Barcode,
                [PropertyNames.RussianFns.ItemPaymentType] = receiptItem.PaymentType,
                [PropertyNames.RussianFns.ItemGtin] = receiptItem.Gtin?.Trim(),
                [PropertyNames.RussianFns.ItemSerialNumber] = receiptItem.SerialNumber?.Trim(),
            }
            .Where(kv => kv.Value != null)
            .ToImmutableDictionary(kv => kv.Key, kv => kv.Value)
            );
    }
    public InlineDocumentItem ToInline() => new(Name, TotalModifier, Total, Quantity, Price, Properties);

    private static bool IsQuantityValid(long? price, float? quantity, long total)
    {
        // With no usable price, a quantity of 10000 or more is treated as invalid and replaced by
        // 1.0.
        if (price is not {} p || p == 0) return quantity is null or < 10000;

        if (quantity is not {} q) return true;

        var derivedQuantity = (decimal)total / p;

        // A quantity is kept only if it is within 0.1 of Sum divided by Price. For example, Sum
        // 1299 and Price 1000 give 1.299, so a reported 1.3 passes.
        return Math.Abs(derivedQuantity - (decimal)q) < 0.1m;
    }
    private static decimal DeriveQuantity(long total, long? price)
    {
        // Rounds to two places using midpoint-to-even; 1299 / 1000 gives 1.30.
        return price switch
        {
            null or 0 => 1.0m,
            _ => Math.Round((decimal)total / price.Value, 2)
        };
    }
}
