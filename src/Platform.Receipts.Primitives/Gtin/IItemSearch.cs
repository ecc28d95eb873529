/*
 * Internal source of target property names paired with optional values.
 */
using System.Collections.Generic;

namespace Platform.Receipts.Primitives.Gtin;

internal interface IItemSearch
{
	IReadOnlyCollection<(string TargetProperty, string? Value)> Get();
}
