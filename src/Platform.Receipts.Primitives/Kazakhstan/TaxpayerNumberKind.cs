/*
 * Kinds of taxpayer number; Business is the default zero value.
 */
namespace Platform.Receipts.Primitives.Kazakhstan;

public enum TaxpayerNumberKind
{
	Business,
	Individual
}
