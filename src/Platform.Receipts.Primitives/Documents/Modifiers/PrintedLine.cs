/*
 * One receipt line as printed, with an optional modifier defaulting to null.
 */
namespace Platform.Receipts.Primitives.Documents.Modifiers;

public sealed record PrintedLine(string Name, decimal? Quantity, long? UnitPrice,
	long Total, long? TotalModifier = null);
