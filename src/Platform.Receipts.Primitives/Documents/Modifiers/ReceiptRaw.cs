namespace Platform.Receipts.Primitives.Documents.Modifiers;

/// <summary>
/// A receipt's totals and its items, each a <see cref="ReceiptRawItem"/>.
/// </summary>
public sealed record ReceiptRaw(
    long Total,
    long? TotalWithoutDiscount,
    long? Discount,
    long? Markup,
    IReadOnlyList<ReceiptRawItem> Items);
