namespace Platform.Receipts.Primitives.Documents;

/// <summary>
/// Both overloads keep the clock reading and drop the kind; a DateTimeOffset's offset is discarded,
/// not applied.
/// </summary>
public static class DateTimeExtensions
{
    /// <summary>
    /// В первую очередь для Created подлежащего отправке документа.
    /// </summary>
    public static DateTime ToDocumentCreatedAt(this DateTime dt) =>
        DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);

    /// <summary>
    /// В первую очередь для Created подлежащего отправке документа.
    /// </summary>
    public static DateTime ToDocumentCreatedAt(this DateTimeOffset dt) =>
        DateTime.SpecifyKind(dt.DateTime, DateTimeKind.Unspecified);
}
