/*
 * Read-only contract for a document's content, pairing a currency and integer total with its items
 * and an open string-keyed property dictionary; Type here resolves to the Documents.Type enum, not
 * System.Type.
 */
using System;
using System.Collections.Generic;
using Platform.Receipts.Primitives.Localizations;

namespace Platform.Receipts.Primitives.Documents;

public interface IDocumentContent
{
	Type Type { get; }
	Localization Localization { get; }
	DateTime CreatedAt { get; }
	string Currency { get; }
	long Total { get; }
	IReadOnlyCollection<DocumentItem> Items { get; }
	IReadOnlyDictionary<string, object> Properties { get; }
}
