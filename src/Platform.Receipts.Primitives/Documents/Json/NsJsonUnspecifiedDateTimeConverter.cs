/*
 * Newtonsoft.Json converter that clears the DateTime kind on both write and read, so values
 * round-trip as plain wall-clock times without UTC or local meaning.
 */
using System;
using Newtonsoft.Json;

namespace Platform.Receipts.Primitives.Documents.Json;

public sealed class NsJsonUnspecifiedDateTimeConverter : JsonConverter<DateTime>
{
	public override void WriteJson(JsonWriter writer, DateTime value, JsonSerializer serializer)
	{
		// With Unspecified kind the serializer writes the time without a Z or offset suffix, and
		// no time-zone conversion is applied to the value.
		value = DateTime.SpecifyKind(value, DateTimeKind.Unspecified);
		serializer.Serialize(writer, value);
	}

	public override DateTime ReadJson(JsonReader reader, System.Type objectType, DateTime existingValue, bool hasExistingValue,
		JsonSerializer serializer)
		=> DateTime.SpecifyKind(serializer.Deserialize<DateTime>(reader), DateTimeKind.Unspecified);
}
