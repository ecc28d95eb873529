/*
 * Holds a document line item as read from JSON, with its properties going through a custom
 * converter, and turns it into a DocumentItem whose properties are immutable.
 */
using System.Collections.Immutable;
using FluentValidation;
using Newtonsoft.Json;
using Platform.Receipts.Primitives.Documents.Json;

namespace Platform.Receipts.Primitives.Documents;

public record InlineDocumentItem(
    string Name,
    long? TotalModifier,
    long Total,
    decimal? Quantity,
    long? Price,
    [property: JsonConverter(typeof(NsJsonPropertiesConverter))]
    IReadOnlyDictionary<string, object>? Properties)
{
    /// <summary>
    /// Properties are copied with case-insensitive keys, so "Qty" and "qty" in one item cause an
    /// ArgumentException as duplicate keys; null properties become an empty dictionary.
    /// </summary>
    public DocumentItem ToDocumentItem() => new(
        Name, TotalModifier, Total, Quantity, Price,
        Properties?.ToImmutableDictionary(StringComparer.OrdinalIgnoreCase) ?? ImmutableDictionary<string, object>.Empty
    );

    public class Validator : AbstractValidator<InlineDocumentItem>
    {
        /// <summary>
        /// Only Name is checked; a null or empty name reports "missing", and a name over 255
        /// characters reports "tooLong".
        /// </summary>
        public Validator() => RuleFor(x => x.Name)
            .NotNull().WithMessage("missing")
            .NotEmpty().WithMessage("missing")
            .MinimumLength(1).WithMessage("tooShort")
            .MaximumLength(255).WithMessage("tooLong");
    }
}
