namespace Platform.Receipts.Primitives.Documents.Modifiers;

/// <summary>
/// Typed per-item product identity: GTIN and serial number.
/// </summary>
public record ReceiptItemProperties(string? Gtin, string? SerialNumber)
{
    /// <summary>An item with no product identity (non-marked goods).</summary>
    public static ReceiptItemProperties Empty => new(null, null);
}
