using FluentValidation;
using Newtonsoft.Json;
using Platform.Receipts.Primitives.Documents.Json;
using Platform.Receipts.Primitives.Localizations;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Platform.Receipts.Primitives.Documents;

using Core.Contracts.Receipt.Qr;
using System.Linq;

/// <summary>
///     Отличие от <see cref="Document" />:
///     — <see cref="Properties"/> — только реквизиты в исходном виде,
///     — <see cref="Items"/> — обычные закупки,
///     — но ещё без <see cref="DocumentId"/>, что попадёт в <see cref="Document"/> </summary>
public record InlineDocument(
        Type Type,
        Localization Localization,

        [JsonConverter(typeof(NsJsonUnspecifiedDateTimeConverter))]
        DateTime CreatedAt,

        string Currency,
        long? TotalModifier,
        long Total,
        IReadOnlyCollection<InlineDocumentItem> Items,

        [JsonConverter(typeof(NsJsonPropertiesConverter))]
        IReadOnlyDictionary<string, object>? Properties
    )
{
    /// <summary>
    /// Builds the id, items and properties in that order, because the universal branch decides
    /// whether the properties must get a composed internal number.
    /// </summary>
    public Document ToDocument()
    {
        Guid documentId;
        ImmutableArray<DocumentItem> items = Items.Select(i => i.ToDocumentItem()).ToImmutableArray();
        // The stored value must be a string or absent, since any other type makes the cast throw.
        string? internalDocumentNumber = (string?)Properties?.GetValueOrDefault(PropertyNames.UniversalInline.InternalDocumentNumber);

        bool shouldRewriteInternalDocumentNumber = false;

        // Both fiscal keys must be present to take the Russian branch, and null Properties counts
        // as missing through the `?? false`.
        if (Properties?.ContainsKeys(PropertyNames.RussianFns.FiscalDriveNumber, PropertyNames.RussianFns.FiscalDocumentNumber)
         ?? false)
        {
            // The drive number must be stored as a string and the document number as a boxed long,
            // or the casts throw.
            documentId = DocumentId.CreateForRussianFnsReceipt(
                (string)Properties[PropertyNames.RussianFns.FiscalDriveNumber],
                (long)Properties[PropertyNames.RussianFns.FiscalDocumentNumber]
            );
        }
        else
        {
            // Outside the Russian branch a retail name is required, and a missing one raises
            // FormatException.
            string retailName = (string?)Properties?.GetValueOrDefault(PropertyNames.UniversalInline.RetailName)
             ?? throw new FormatException($"{nameof(Document)}.{nameof(Document.Properties)}.{nameof(PropertyNames.UniversalInline.RetailName)} is required.");

            // A whitespace-only number counts as missing and is replaced by the composed one,
            // which is also written back into the properties later.
            if (string.IsNullOrWhiteSpace(internalDocumentNumber))
            {
                internalDocumentNumber = ComposeInternalDocumentNumber(CreatedAt, Total, retailName);
                shouldRewriteInternalDocumentNumber = true;
            }

            // Preliminary documents are identified by order and table number instead of the retail
            // name and internal number. Every other type uses CreateForUniversal.
            documentId = Type switch
            {
                Type.UniversalPreliminary => DocumentId.CreateForUniversalPreliminary(
                    Localization,
                    CreatedAt,
                    Total,
                    OrderRequisites.ReadText(Properties, PropertyNames.UniversalInline.OrderNumber),
                    OrderRequisites.ReadText(Properties, PropertyNames.UniversalInline.TableNumber)),

                _ => DocumentId.CreateForUniversal(
                    Localization,
                    CreatedAt,
                    Total,
                    retailName,
                    internalDocumentNumber)
            };
        }

        // Non-blank string values are trimmed and all other values pass through unchanged. When a
        // number was composed, any supplied entry under that key is dropped in any letter casing,
        // so the composed value becomes its only entry.
        var documentProperties = Properties == null
            ? new Dictionary<string, object>()
            : Properties
              .Select(kv =>
              {
                  if (kv.Value is string stringValue && !string.IsNullOrWhiteSpace(stringValue))
                      return new KeyValuePair<string, object>(kv.Key, stringValue.Trim());

                  return kv;
              })
              .Where(kv => !shouldRewriteInternalDocumentNumber
                           || !string.Equals(kv.Key, PropertyNames.UniversalInline.InternalDocumentNumber, StringComparison.OrdinalIgnoreCase))
              .ToDictionary();

        if (shouldRewriteInternalDocumentNumber)
            documentProperties.Add(PropertyNames.UniversalInline.InternalDocumentNumber, internalDocumentNumber);

        return new Document
        (
            Id: documentId,
            Type,
            Localization,
            CreatedAt,
            Currency: Currency.ToUpperInvariant(),
            TotalModifier,
            Total,
            items,
            // без явного компаратора получается dictionary с Comparer.Default и
            // lowercase-ключи ("retailname") не находятся при обращении (Document.Properties?.GetValueOrDefault(PropertyNames.UniversalInline.RetailName)) → SubmitReceiptController постоянно падает с ошибкой "...Properties.RetailName is required."
            // поэтому собираем словарь с IgnoreCase
            documentProperties.ToImmutableDictionary(StringComparer.OrdinalIgnoreCase)
        );
    }

    /// <summary>
    ///     Устанавливает внутренний номер документа, который используется <br />
    ///     — только если сам не передан
    /// </summary>
    public InlineDocument SetInternalDocumentNumber(IInternalDocumentNumber credentials)
        => SetInternalDocumentNumber(credentials.InternalDocumentNumber);

    /// <summary>
    ///     Устанавливает внутренний номер документа, который используется <br />
    ///     — только если сам не передан
    /// </summary>
    public InlineDocument SetInternalDocumentNumber(string internalDocumentNumber)
    {
        if (Properties?.ContainsKey(PropertyNames.UniversalInline.InternalDocumentNumber) ?? false)
            return this;

        // Copies into a new case-insensitive dictionary so the record's own Properties are not
        // changed and the returned record is a new instance.
        var properties = Properties?.ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase)
                      ?? new Dictionary<string, object>();

        properties.Add(PropertyNames.UniversalInline.InternalDocumentNumber, internalDocumentNumber);

        return new InlineDocument(
            Type,
            Localization,
            CreatedAt,
            Currency,
            TotalModifier,
            Total,
            Items,
            properties
        );
    }

    /// <summary>
    /// Only spaces, tabs, LF and CR are removed from the name. For example, total 12345 and name
    /// "Coffee Shop\n" give "&lt;stamp&gt;-12345-CoffeeShop", where the stamp is a 24-hour
    /// yyyyMMddTHHmmss value. A total of -500 yields "--500".
    /// </summary>
    public static string ComposeInternalDocumentNumber(DateTime createdAt, long total, string retailName)
    {
        string mergedRetailName = retailName
                                  .Replace(" ", string.Empty)
                                  .Replace("\t", string.Empty)
                                  .Replace("\n", string.Empty)
                                  .Replace("\r", string.Empty);

        return $"{createdAt:yyyyMMddTHHmmss}-{total}-{mergedRetailName}";
    }

    /// <summary>
    /// Returns a supplied non-blank number, or a composed one when a non-blank retail name exists,
    /// or otherwise null. Fiscal keys are not consulted here.
    /// </summary>
    public string? ResolveInternalDocumentNumber()
    {
        if (Properties?.GetValueOrDefault(PropertyNames.UniversalInline.InternalDocumentNumber) is string internalDocumentNumber
            && !string.IsNullOrWhiteSpace(internalDocumentNumber))
        {
            return internalDocumentNumber;
        }

        if (Properties?.GetValueOrDefault(PropertyNames.UniversalInline.RetailName) is string retailName
            && !string.IsNullOrWhiteSpace(retailName))
        {
            return ComposeInternalDocumentNumber(CreatedAt, Total, retailName);
        }

        return null;
    }

    /// <summary>
    /// The messages are short codes such as "missing" or "tooLong". Each WithMessage applies only
    /// to the rule just before it, so NotNull and IsInEnum keep their default messages.
    /// </summary>
    public class Validator : AbstractValidator<InlineDocument>
    {
        public Validator()
        {
            RuleFor(x => x.Localization)
               .NotNull()
               .WithMessage("missing")
               .ChildRules(r =>
                {
                    // Language and locality ids each must be non-empty and between 2 and 20
                    // characters long.
                    r.RuleFor(x => x.LanguageId)
                       .NotNull()
                       .NotEmpty()
                       .WithMessage("missing")
                       .MinimumLength(2)
                       .WithMessage("tooShort")
                       .MaximumLength(20)
                       .WithMessage("tooLong");

                    r.RuleFor(x => x.LocalityId)
                       .NotNull()
                       .NotEmpty()
                       .WithMessage("missing")
                       .MinimumLength(2)
                       .WithMessage("tooShort")
                       .MaximumLength(20)
                       .WithMessage("tooLong");
                });

            // IsInEnum rejects numeric values that are not defined in the enum, and Unknown is
            // rejected explicitly.
            RuleFor(x => x.Type)
               .IsInEnum()
               .NotEqual(Type.Unknown)
               .WithMessage("invalid");

            // Each item is checked with the item validator after the collection is confirmed to be
            // non-empty.
            RuleFor(x => x.Items)
               .NotNull()
               .NotEmpty()
               .WithMessage("missing")
               .ForEach(i => i.SetValidator(new InlineDocumentItem.Validator()));

            // The length is checked before any upper-casing, and must be between 3 and 10
            // characters.
            RuleFor(x => x.Currency)
               .NotNull()
               .NotEmpty()
               .WithMessage("missing")
               .MinimumLength(3)
               .WithMessage("tooShort")
               .MaximumLength(10)
               .WithMessage("tooLong");

            // For example, Total 1000 with modifier -100 gives 900, and items of 500 and 450 with
            // modifier -50 also sum to 900, so the check passes. The check is skipped when Items
            // is null.
            RuleFor(x => x.Total)
               .Must(
                    (document, total) =>
                    {
                        // A missing modifier counts as zero, both on the document and on each
                        // item.
                        long documentTotal = total + document.TotalModifier.GetValueOrDefault(0);
                        long itemsTotal = document.Items.Sum(
                            item => item.Total + item.TotalModifier.GetValueOrDefault(0));

                        return documentTotal == itemsTotal;
                    })
               .WithMessage("itemsSumMismatchTotal")
               .When(document => document.Items != null);
        }
    }
}
