/*
 * GTIN and serial number of one receipt item; either may be null.
 */
namespace Platform.Receipts.Primitives.Gtin;

public record ReceiptItemProperties(string? Gtin, string? SerialNumber);
