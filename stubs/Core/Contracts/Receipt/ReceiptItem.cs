// Stands in for the maker's Core package, which no registry serves: only what the library calls.
namespace Core.Contracts.Receipt;

/// <summary>An item of a Russian FNS receipt; amounts in minor units.</summary>
public record ReceiptItem
{
    public string Name { get; init; } = string.Empty;
    public long? Price { get; init; }
    public float? Quantity { get; init; }
    public long Sum { get; init; }
    public string? Barcode { get; init; }
    public int? PaymentType { get; init; }
    public string? Gtin { get; init; }
    public string? SerialNumber { get; init; }
}
