/*
 * Central list of the string keys used in document Properties dictionaries, grouped by document
 * source, plus the shared UniversalInline keys. The keys are static readonly fields rather than
 * constants, so they cannot be used in attributes or switch case labels. Dictionaries built in
 * this codebase from JSON or during normalization compare keys with OrdinalIgnoreCase, so casing
 * differences in stored keys do not prevent a match.
 */
namespace Platform.Receipts.Primitives.Documents;

public static class PropertyNames
{
	public static class Netmonet
	{
		public static readonly string OrderId = "netmonetOrderId";
		public static readonly string WaiterId = "netmonetWaiterId";
		/// <summary>
		/// The field drops the Netmonet prefix but the key value keeps it.
		/// </summary>
		public static readonly string ItemDishId = "netmonetDishId";
	}

	public static class RussianFns
	{
		public static readonly string User = "user";
		public static readonly string UserInn = "userInn";
		public static readonly string KktRegId = "kktRegId";
		public static readonly string FiscalDriveNumber = "fiscalDriveNumber";
		public static readonly string FiscalDocumentNumber = "fiscalDocumentNumber";
		public static readonly string FiscalSign = "fiscalSign";
		public static readonly string OperationType = "operationType";
		public static readonly string TaxationType = "taxationType";
		public static readonly string RetailPlace = "retailPlace";
		public static readonly string RetailAddress = "retailAddress";
		/// <summary>
		/// A separate key from RetailAddress above; the two are not aliases.
		/// </summary>
		public static readonly string RetailPlaceAddress = "retailPlaceAddress";
		public static readonly string BuyerRequisites = "buyerRequisites";
		public static readonly string EndSellerRequisites = "endSellerRequisites";
		/// <summary>
		/// These item-level fields are prefixed Item, but their key values are not, for example
		/// "barcode".
		/// </summary>
		public static readonly string ItemBarcode = "barcode";
		public static readonly string ItemPaymentType = "paymentType";
		public static readonly string ItemGtin = "gtin";
		public static readonly string ItemSerialNumber = "serialNumber";
	}

	public static class Spain
	{
		public static readonly string NIF = "nif";
	}

	/// <summary>
	/// Keys that are not tied to one source and are stored inline in the properties dictionary.
	/// </summary>
	public static class UniversalInline
	{
		public static readonly string RetailName = "retailName";
		public static readonly string StoreAddress = "storeAddress";
		public static readonly string InternalDocumentNumber = "internalDocumentNumber";
		public static readonly string SellerFiscalEntityCode = "sellerFiscalEntityCode";
		public static readonly string PreliminaryDocumentId = "preliminaryDocumentId";
		public static readonly string FiscalDocumentId = "fiscalDocumentId";
		public static readonly string OrderNumber = "orderNumber";
		public static readonly string TableNumber = "tableNumber";
		public static readonly string VatLines = "vatLines";
		public static readonly string BonusAmount = "bonusAmount";
		public static readonly string BonusRatePercent = "bonusRatePercent";
		/// <summary>
		/// NormalizedReceipt.ApplyProperties writes a TotalsNormalization under this key and
		/// TotalsNormalization.Read reads it back.
		/// </summary>
		public static readonly string TotalsNormalization = "totalsNormalization";
		public static readonly string OriginalTotal = "originalTotal";
	}
}
