/*
 * Holds a receipt's normalized totals, items and printed lines, and produces its properties in two
 * steps: first OriginalTotal.Apply, then storing Normalization under the totals-normalization key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Platform.Receipts.Primitives.Documents.Modifiers;

public sealed record NormalizedReceipt(
	long Total, long? TotalModifier,
	IReadOnlyList<NormalizedItem> Items,
	IReadOnlyList<PrintedLine> PrintedLines,
	string Interpretation, string Warning,
	TotalsNormalization Normalization)
{
	public IReadOnlyDictionary<string, object> ApplyProperties(IReadOnlyDictionary<string, object> properties)
	{
		// Keys compare case-insensitively, so a totals-normalization entry spelled with different
		// casing is still replaced below.
		var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		// Total is passed in both positions; a null result from Apply is treated as an empty
		// dictionary.
		foreach (var (key, value) in OriginalTotal.Apply(properties, Total, Total)
			?? ImmutableDictionary<string, object>.Empty)
			result[key] = value;

		// Remove comes first because Dictionary.Add throws if the key is already present.
		result.Remove(PropertyNames.UniversalInline.TotalsNormalization);
		result.Add(PropertyNames.UniversalInline.TotalsNormalization, Normalization);

		return result;
	}
}
