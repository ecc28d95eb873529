/*
 * Kinds of document content; Unknown is the default zero value.
 */
namespace Platform.Receipts.Primitives.Documents;

public enum Type
{
	Unknown,
	Universal,
	RussianFns,
	Netmonet,
	UniversalPreliminary,
}
