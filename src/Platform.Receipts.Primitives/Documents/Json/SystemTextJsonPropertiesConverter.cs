/*
 * Converts a JSON object to and from a read-only dictionary with case-insensitive string keys.
 * Read walks the tokens itself, turning strings, numbers and booleans straight into values and
 * passing other values to the serializer; Write emits each entry, renaming keys through the
 * options' naming policy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Platform.Receipts.Primitives.Documents.Json;

/// <summary>
/// System.Text.Json converter for the <c>Document.Properties</c> dictionary.
/// Reads JSON objects into a case-insensitive <see cref="Dictionary{TKey, TValue}"/>
/// exposed as a read-only view.
/// </summary>
public sealed class SystemTextJsonPropertiesConverter : JsonConverter<IReadOnlyDictionary<string, object>>
{
	public override IReadOnlyDictionary<string, object> Read(
		ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
	{
		if (reader.TokenType != JsonTokenType.StartObject)
			throw new JsonException();

		// Keys compare case-insensitively, so an object holding both "Total" and "total" makes Add
		// throw.
		var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		while (reader.Read())
		{
			if (reader.TokenType == JsonTokenType.EndObject)
				return new ReadOnlyDictionary<string, object>(dict);

			if (reader.TokenType != JsonTokenType.PropertyName)
				throw new JsonException();

			var key = reader.GetString()!;
			reader.Read();

			object value;

			switch (reader.TokenType)
			{
				case JsonTokenType.String:
					value = reader.GetString()!;
					break;
				case JsonTokenType.Number:
					// A number becomes a long when it fits, so 42 gives 42L, and otherwise a
					// double, so 1.5 gives 1.5.
					value = reader.TryGetInt64(out var integer) ? integer : (object)reader.GetDouble();
					break;
				case JsonTokenType.True:
					value = true;
					break;
				case JsonTokenType.False:
					value = false;
					break;
				default:
					// Null, arrays and nested objects are handed to the serializer with the same
					// options.
					value = JsonSerializer.Deserialize<object>(ref reader, options)!;
					break;
			}

			dict.Add(key, value);
		}

		// Reaching the end of input before the closing brace means the object was cut short.
		throw new JsonException();
	}

	public override void Write(
		Utf8JsonWriter writer, IReadOnlyDictionary<string, object>? value, JsonSerializerOptions options)
	{
		writer.WriteStartObject();

		foreach (var (key, val) in value!)
		{
			var propertyName = options.PropertyNamingPolicy?.ConvertName(key) ?? key;
			writer.WritePropertyName(propertyName);
			JsonSerializer.Serialize(writer, val, options);
		}

		writer.WriteEndObject();
	}
}
