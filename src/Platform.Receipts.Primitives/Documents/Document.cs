using System.Text.Json.Serialization;
using Platform.Receipts.Primitives.Documents.Json;
using Platform.Receipts.Primitives.Localizations;

namespace Platform.Receipts.Primitives.Documents;

/// <summary>
/// A document ready to be sent to a service provider, with its deterministic <see cref="Id"/>
/// (see <see cref="DocumentId"/>); made from an <see cref="InlineDocument"/> by <see cref="InlineDocument.ToDocument"/>.
/// </summary>
public record Document(
    Guid Id,
    Type Type,
    Localization Localization,
    [property: Newtonsoft.Json.JsonConverter(typeof(NsJsonUnspecifiedDateTimeConverter))]
    DateTime CreatedAt,
    string Currency,
    long? TotalModifier,
    long Total,
    IReadOnlyCollection<DocumentItem> Items,
    [property: Newtonsoft.Json.JsonConverter(typeof(NsJsonPropertiesConverter))]
    [property: JsonConverter(typeof(SystemTextJsonPropertiesConverter))]
    IReadOnlyDictionary<string, object> Properties) : IDocumentContent;
