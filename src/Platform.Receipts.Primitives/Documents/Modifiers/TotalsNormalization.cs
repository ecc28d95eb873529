/*
 * Records how a receipt's totals were normalized, stored as a document property. Each field
 * carries matching names for Newtonsoft.Json and System.Text.Json, so either serializer produces
 * the same JSON. Read turns the stored value back into a record whichever form it arrived in: the
 * record itself, a Newtonsoft JObject or a System.Text.Json element.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json.Linq;

namespace Platform.Receipts.Primitives.Documents.Modifiers;

public sealed record TotalsNormalization(
	[property: Newtonsoft.Json.JsonProperty("version")]
	[property: JsonPropertyName("version")]
	int Version,
	[property: Newtonsoft.Json.JsonProperty("totalsAdjusted")]
	[property: JsonPropertyName("totalsAdjusted")]
	bool TotalsAdjusted,
	[property: Newtonsoft.Json.JsonProperty("checkModifier")]
	[property: JsonPropertyName("checkModifier")]
	long? CheckModifier)
{
	public const int CurrentVersion = 1;

	public static TotalsNormalization? Read(IReadOnlyDictionary<string, object>? properties)
	{
		// A null dictionary or an absent key yields null rather than an error.
		var raw = properties?.GetValueOrDefault(PropertyNames.UniversalInline.TotalsNormalization);

		if (raw is null) return null;

		// A typed instance is returned as is; a JObject or an object-kind JsonElement is
		// deserialized. Any other value throws FormatException, including a JsonElement holding a
		// JSON null, array or string.
		return raw switch
		{
			TotalsNormalization typed => typed,
			JObject jObj => jObj.ToObject<TotalsNormalization>(),
			JsonElement element when element.ValueKind == JsonValueKind.Object => JsonSerializer.Deserialize<TotalsNormalization>(
				element),
			_ => throw new FormatException(
				$"Document property '{PropertyNames.UniversalInline.TotalsNormalization}' is {raw.GetType().Name}, not an object.")
		};
	}
}
