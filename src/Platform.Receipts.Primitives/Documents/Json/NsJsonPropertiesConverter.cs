using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Platform.Receipts.Primitives.Documents.Json;

/// <summary>
/// Newtonsoft.Json converter for the <c>Document.Properties</c> dictionary.
/// Delegates to the serializer's default dictionary handling for writing,
/// and uses a concrete <see cref="Dictionary{TKey, TValue}"/> target for reading.
/// </summary>
public sealed class NsJsonPropertiesConverter : JsonConverter<IReadOnlyDictionary<string, object>>
{
	public override void WriteJson(JsonWriter writer, IReadOnlyDictionary<string, object>? value, JsonSerializer serializer)
		=> serializer.Serialize(writer, value);

	public override IReadOnlyDictionary<string, object>? ReadJson(JsonReader reader, System.Type objectType,
		IReadOnlyDictionary<string, object>? existingValue, bool hasExistingValue, JsonSerializer serializer)
	{
		if (reader.TokenType == JsonToken.Null)
			return ImmutableDictionary<string, object>.Empty;

		var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		serializer.Populate(reader, dict);
		return new ReadOnlyDictionary<string, object>(dict);
	}
}
