using System.Collections.Generic;

namespace Platform.Receipts.Primitives.Gtin;

internal interface IItemSearch
{
	IReadOnlyCollection<(string Serial, string Gtin)> Get();
}
