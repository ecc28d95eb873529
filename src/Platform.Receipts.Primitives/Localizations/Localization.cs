/*
 * Pairs a locality identifier with a language identifier and offers named presets, including Empty
 * with both values null.
 */
namespace Platform.Receipts.Primitives.Localizations;

public record Localization(string? LocalityId, string? LanguageId)
{
    public static readonly Localization Russian = new("rus", "rus");
    public static readonly Localization Georgia = new("geo", "geo");
    public static readonly Localization Spain = new("esp", "spa");
    public static readonly Localization Mexico = new("mex", "spa");
    public static readonly Localization Kazakhstan = new("kaz", "rus");
    public static readonly Localization Uzbekistan = new("UZ", "UZ");
    public static readonly Localization Empty = new(null, null);

    /// <summary>
    /// Unlike the record's generated equality, which compares strings case-sensitively, this
    /// ignores case, so "uz" matches Uzbekistan. Two nulls compare equal, so Empty equals any
    /// all-null pair.
    /// </summary>
    public bool IsEqual(Localization localization)
        => string.Equals(LocalityId, localization.LocalityId, StringComparison.InvariantCultureIgnoreCase) &&
           string.Equals(LanguageId, localization.LanguageId, StringComparison.InvariantCultureIgnoreCase);
}
