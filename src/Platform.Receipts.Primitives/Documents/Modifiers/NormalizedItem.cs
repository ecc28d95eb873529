/*
 * Holds an item's normalized total, optional modifier and printed total, and hands the printed
 * total and the total to OriginalTotal.Apply.
 */
using System.Collections.Generic;

namespace Platform.Receipts.Primitives.Documents.Modifiers;

public sealed record NormalizedItem(long Total, long? TotalModifier, long PrintedTotal)
{
	public IReadOnlyDictionary<string, object> ApplyProperties(IReadOnlyDictionary<string, object> properties)
		=> OriginalTotal.Apply(properties, PrintedTotal, Total);
}
