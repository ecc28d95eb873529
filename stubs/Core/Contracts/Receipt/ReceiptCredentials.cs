// Stands in for the maker's Core package, which no registry serves: only what the library calls.
namespace Core.Contracts.Receipt;

/// <summary>The fields that identify a Russian FNS receipt; the total in minor units.</summary>
public record ReceiptCredentials
{
    public int OperationType { get; init; }
    public string FiscalDriveNumber { get; init; } = string.Empty;
    public long FiscalDocumentNumber { get; init; }
    public long FiscalSign { get; init; }
    public long TotalSum { get; init; }
    public DateTime DateTime { get; init; }
}
