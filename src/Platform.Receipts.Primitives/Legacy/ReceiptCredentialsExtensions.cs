using Core.Contracts.Receipt;
using Core.Extensions;
using Platform.Receipts.Primitives.Documents;

namespace Platform.Receipts.Primitives.Legacy;

public static class ReceiptCredentialsExtensions
{
    private static readonly TimeSpan ReceiptDateTimeTolerance = TimeSpan.FromHours(6);
    private const long FiscalSignLowerBytesMask = 0xFFFFFFFFL;
    
    /// <summary>
    ///     Функция сравнит отдельные поля чека, дополнительные данные не учитываются.
    ///     С учетом не до конца ясной ситуации с часовыми поясами наш допуск для дат
    ///     будет разительный - 6 часов.
    /// </summary>
    public static bool IsEquivalent(this ReceiptCredentials a, ReceiptCredentials b)
    {
        return a.OperationType == b.OperationType
               && a.FiscalDriveNumber == b.FiscalDriveNumber
               && a.FiscalDocumentNumber == b.FiscalDocumentNumber
               && IsFiscalSignEquivalent(a.FiscalSign, b.FiscalSign)
               && a.TotalSum == b.TotalSum
               && IsReceiptDateTimeEquivalent(a.DateTime, b.DateTime);
    }

    /// <summary>
    /// Signs match when their lower 32 bits agree, whatever the upper bits hold, so 0x1000000AB
    /// equals 0xAB. The full comparison is only a shortcut.
    /// </summary>
    public static bool IsFiscalSignEquivalent(long a, long b) =>
        a == b || (a & FiscalSignLowerBytesMask) == (b & FiscalSignLowerBytesMask);

    public static bool IsReceiptDateTimeEquivalent(DateTime a, DateTime b)
    {
        var fsDateTime = a.NormalizeReceiptDateTime().Trim();
        var checkedDateTime = b.NormalizeReceiptDateTime().Trim();
        // Duration drops the sign, so argument order does not matter, and a gap of exactly six
        // hours still counts as equivalent.
        return (fsDateTime - checkedDateTime).Duration() <= ReceiptDateTimeTolerance;
    }

    /// <summary>
    /// Все операции стоит вести с датами с указанным Unspecified.
    /// </summary>
    private static DateTime NormalizeReceiptDateTime(this DateTime dt)
    {
        return dt.ToDocumentCreatedAt();
    }
}
