/*
 * Immutable record holding one receipt item's values; only Total is required, and every other
 * field may be null.
 */
namespace Platform.Receipts.Primitives.Documents.Modifiers;

/// <summary>
/// Being a record, two items compare equal when all ten fields match by value.
/// </summary>
public sealed record ReceiptRawItem(string? Name, decimal? Quantity, long? Price, long Total,
									long? TotalWithoutDiscount, long? Discount, decimal? DiscountPercent,  long? Markup,
									bool? DiscountIncludedInTotal, bool? MarkupIncludedInTotal)
{

}
