using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Platform.Receipts.Primitives.Localizations;

namespace Platform.Receipts.Primitives.Documents;

/// <summary>
/// Name-based ids of documents (RFC 4122, version 5): the same receipt gets the same id on every run and machine.
/// </summary>
public static class DocumentId
{
    private static readonly Guid Namespace = new("d18b8451-6e4b-4f15-ad73-208f3e81d3f3");

    public static Guid CreateForRussianFnsReceipt(string fiscalDriveNumber, long fiscalDocumentNumber)
        => Create(Type.RussianFns, fiscalDriveNumber, fiscalDocumentNumber.ToString(CultureInfo.InvariantCulture));

    public static Guid CreateForUniversal(Localization localization, DateTime createdAt, long total, string retailName, string internalDocumentNumber)
        => Create(Type.Universal, [.. Parts(localization, createdAt, total), retailName, internalDocumentNumber]);

    /// <summary>Order and table numbers are compared as <see cref="OrderRequisites.Normalize"/> makes them: "Заказ №005" is order 5.</summary>
    public static Guid CreateForUniversalPreliminary(Localization localization, DateTime createdAt, long total, string? orderNumber, string? tableNumber)
        => Create(Type.UniversalPreliminary,
            [.. Parts(localization, createdAt, total), OrderRequisites.Normalize(orderNumber), OrderRequisites.Normalize(tableNumber)]);

    // Localization ids are compared ignoring case, as Localization.IsEqual does.
    private static string?[] Parts(Localization localization, DateTime createdAt, long total) =>
    [
        localization.LocalityId?.ToLowerInvariant(),
        localization.LanguageId?.ToLowerInvariant(),
        createdAt.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture),
        total.ToString(CultureInfo.InvariantCulture),
    ];

    private static Guid Create(Type type, params string?[] parts)
    {
        // Each part prefixed by its length, so that no two lists of parts make the same name.
        var name = string.Concat(parts.Select(x => x?.Trim()).Prepend(type.ToString()).Select(x => $"{x?.Length}:{x}"));
        var hash = SHA1.HashData([.. Namespace.ToByteArray(bigEndian: true), .. Encoding.UTF8.GetBytes(name)]);

        var bytes = hash[..16];
        bytes[6] = (byte)(bytes[6] & 0x0F | 0x50); // version 5
        bytes[8] = (byte)(bytes[8] & 0x3F | 0x80); // RFC 4122 variant

        return GuidExtensions.FromByteArray(bytes);
    }
}
