// Stands in for the maker's Core package, which no registry serves: only what the library calls.
namespace Core.Contracts.Receipt.Qr;

public interface IInternalDocumentNumber
{
    string InternalDocumentNumber { get; }
}
