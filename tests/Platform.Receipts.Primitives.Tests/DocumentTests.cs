using System.Text.Json;
using Core.Contracts.Receipt;
using Core.Contracts.Receipt.Qr;
using Newtonsoft.Json;
using Platform.Receipts.Primitives.Documents;
using Platform.Receipts.Primitives.Localizations;
using Type = Platform.Receipts.Primitives.Documents.Type;

namespace Platform.Receipts.Primitives.Tests;

public class DocumentTests
{
    // An inline document as the platform's callers send it.
    private static InlineDocument Read(string type, string properties, long total = 30000) =>
        JsonConvert.DeserializeObject<InlineDocument>($$"""
            {"type": "{{type}}", "localization": {"localityId": "rus", "languageId": "rus"}, "createdAt": "2026-11-20T13:45:10",
             "currency": "rub", "total": {{total}}, "items": [{"name": "Чай", "total": {{total}}, "properties": null}],
             "properties": {{properties}}}
            """)!;

    /// <summary>
    /// Reading the same JSON twice must give the same id, and changing only the fiscal document
    /// number 4521 to 4522 must give another, so the id comes from the content and is not drawn at
    /// random.
    /// </summary>
    [Fact]
    public void RussianFnsReceiptGetsTheSameIdWhenReadAgain()
    {
        const string properties = """{"fiscalDriveNumber": "9960440300000001", "fiscalDocumentNumber": 4521, "RetailPlace": " Кафе "}""";
        var document = Read("RussianFns", properties).ToDocument();

        Assert.Equal(Read("RussianFns", properties).ToDocument().Id, document.Id);
        Assert.NotEqual(Read("RussianFns", properties.Replace("4521", "4522")).ToDocument().Id, document.Id);
        // The currency sent as "rub" comes out upper-cased.
        Assert.Equal("RUB", document.Currency);
        // The key sent as "RetailPlace" is found as "retailPlace", and the value " Кафе " has lost
        // its spaces.
        Assert.Equal("Кафе", document.Properties["retailPlace"]);
    }

    [Fact]
    public void UniversalReceiptWithoutNumberGetsTheComposedOne()
    {
        var inline = Read("Universal", """{"retailName": "Кофейня на Абая"}""");
        var document = inline.ToDocument();

        // With no number sent, one is composed from createdAt as yyyyMMddTHHmmss, the total and
        // the retail name without spaces: 2026-11-20 13:45:10, 30000 and "Кофейня на Абая" give
        // "20261120T134510-30000-КофейнянаАбая".
        Assert.Equal("20261120T134510-30000-КофейнянаАбая", document.Properties["internalDocumentNumber"]);
        Assert.Equal(inline.ResolveInternalDocumentNumber(), document.Properties["internalDocumentNumber"]);
        // The total is one of the id parts in DocumentId, so 30100 instead of 30000 must change
        // the id.
        Assert.NotEqual(Read("Universal", """{"retailName": "Кофейня на Абая"}""", total: 30100).ToDocument().Id, document.Id);
    }

    [Fact]
    public void InternalDocumentNumberIsFoundWhateverTheCaseOfItsKey()
    {
        // A number set through IInternalDocumentNumber is kept, even though the source sends its
        // retail name under "RetailName".
        var set = Read("Universal", """{"RetailName": "Кофейня"}""").SetInternalDocumentNumber(new Number("A-17")).ToDocument();
        // An empty "InternalDocumentNumber" counts as missing, so the composed
        // "20261120T134510-30000-Shop" is used instead.
        var blank = Read("Universal", """{"RetailName": "Shop", "InternalDocumentNumber": ""}""").ToDocument();

        Assert.Equal("A-17", set.Properties["internalDocumentNumber"]);
        Assert.Equal("20261120T134510-30000-Shop", blank.Properties["internalDocumentNumber"]);
    }

    [Fact]
    public void PreliminaryReceiptIsTheSameForTheSameOrderHoweverWritten()
    {
        // Only the order number varies; the table number is sent as a JSON number.
        Guid Id(string order) => Read("UniversalPreliminary", $$"""{"retailName": "Shop", "orderNumber": "{{order}}", "tableNumber": 7}""").ToDocument().Id;

        // "Заказ №005" and "5" both normalize to "5", so they give the same id, while "6" gives a
        // different one.
        Assert.Equal(Id("Заказ №005"), Id("5"));
        Assert.NotEqual(Id("6"), Id("5"));
    }

    /// <summary>
    /// A Universal receipt has no number to compose without a retail name, and a store address does
    /// not take its place.
    /// </summary>
    [Fact]
    public void UniversalReceiptWithoutRetailNameThrows() =>
        Assert.Throws<FormatException>(() => Read("Universal", """{"storeAddress": "Алматы"}""").ToDocument());

    [Fact]
    public void ValidatorNamesEachFault()
    {
        // Each value breaks one rule: Type.Unknown, a 21-character language id, the two-letter
        // currency "KZ", an empty item name, and an item total of 90 against a document total of
        // 100.
        var document = new InlineDocument(Type.Unknown, new Localization("kaz", new string('r', 21)), DateTime.Now, "KZ", null, 100,
            [new InlineDocumentItem("", null, 90, null, null, null)], null);

        var errors = new InlineDocument.Validator().Validate(document).Errors.Select(x => $"{x.PropertyName}: {x.ErrorMessage}");

        Assert.True(new InlineDocument.Validator().Validate(Read("Universal", "{}")).IsValid);
        // With no items, the sum check is skipped instead of reporting a mismatch.
        Assert.All(new InlineDocument.Validator().Validate(document with { Items = null! }).Errors, x => Assert.NotEqual("itemsSumMismatchTotal", x.ErrorMessage));
        // Assert.Equal compares sequences in order, so reordering the validator's rules breaks
        // this test; the empty name fails both "missing" and "tooShort".
        Assert.Equal(
            ["Localization.LanguageId: tooLong", "Type: invalid", "Items[0].Name: missing", "Items[0].Name: tooShort", "Currency: tooShort", "Total: itemsSumMismatchTotal"],
            errors);
    }

    [Fact]
    public void DocumentRoundTripsThroughNewtonsoftJson()
    {
        // CreatedAt is replaced by a UTC value to see what the Newtonsoft converter does with its
        // kind.
        var document = Read("Universal", """{"retailName": "Shop", "tableNumber": 7}""").ToDocument() with
        {
            CreatedAt = new DateTime(2026, 11, 20, 13, 45, 10, DateTimeKind.Utc)
        };

        var read = JsonConvert.DeserializeObject<Document>(JsonConvert.SerializeObject(document))!;

        // The value comes back with Unspecified kind and the same hour, 13, so the clock time is
        // not shifted.
        Assert.Equal((DateTimeKind.Unspecified, 13), (read.CreatedAt.Kind, read.CreatedAt.Hour));
        // The key was written as "retailName" and is found as "RETAILNAME", so the dictionary read
        // back ignores key case.
        Assert.Equal("Shop", read.Properties["RETAILNAME"]);
        // The table number 7 comes back as a long.
        Assert.Equal(7L, read.Properties["TableNumber"]);
        // "properties": null is read as an empty dictionary, not as null.
        Assert.Empty(Read("Universal", "null").Properties!);
    }

    [Fact]
    public void DocumentRoundTripsThroughSystemTextJsonWithItsNamingPolicy()
    {
        // The mixed values test each kind the properties converter handles: string, long, double,
        // bool and a nested array.
        var document = Read("Universal", """{"retailName": "Shop"}""").ToDocument() with
        {
            Properties = new Dictionary<string, object> { ["RetailName"] = "Shop", ["tableNumber"] = 7L, ["quantity"] = 0.35, ["paid"] = true, ["vatLines"] = new[] { new { rate = 12 } } }
        };
        var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

        var json = System.Text.Json.JsonSerializer.Serialize(document, options);
        var read = System.Text.Json.JsonSerializer.Deserialize<Document>(json, options)!;

        // The camel-case naming policy is applied to the dictionary key too, turning "RetailName"
        // into "retailName".
        Assert.Contains("\"retailName\":\"Shop\"", json);
        Assert.Equal("Shop", read.Properties["RETAILNAME"]);
        // Numbers and booleans come back as long, double and bool.
        Assert.Equal(7L, read.Properties["tableNumber"]);
        Assert.Equal(0.35, read.Properties["quantity"]);
        Assert.Equal(true, read.Properties["paid"]);
        // Nested arrays and objects are left as JsonElement instead of being turned into CLR
        // objects.
        Assert.Equal(12, ((JsonElement)read.Properties["vatLines"])[0].GetProperty("rate").GetInt32());
    }

    [Fact]
    public void FnsItemKeepsAnAgreeingQuantityAndDerivesAnotherOne()
    {
        // 50000 × 0.35 = 17500 equals the sum, so the quantity 0.35 is kept.
        var kept = DocumentItem.FromRussianFnsReceiptItem(new ReceiptItem { Name = "Сыр", Price = 50000, Quantity = 0.35f, Sum = 17500, PaymentType = 4, Gtin = " 04600000000001 " });
        // 4000 × 3 = 12000 does not match 10000, so the quantity becomes 10000 / 4000 = 2.5.
        var derived = DocumentItem.FromRussianFnsReceiptItem(new ReceiptItem { Name = "Хлеб", Price = 4000, Quantity = 3, Sum = 10000 });
        // With a zero price, the quantity 20000 becomes 1.0, even though 0 × 20000 equals the sum
        // of 0.
        var unpriced = DocumentItem.FromRussianFnsReceiptItem(new ReceiptItem { Name = "Пакет", Price = 0, Quantity = 20000, Sum = 0 });

        Assert.Equal([0.35m, 2.5m, 1.0m], new[] { kept.Quantity, derived.Quantity, unpriced.Quantity });
        // Only the paymentType and the trimmed gtin become properties; the null barcode and serial
        // number are left out.
        Assert.Equal(new Dictionary<string, object?> { ["paymentType"] = 4, ["gtin"] = "04600000000001" }, kept.Properties);
        // The gtin survives a trip to the inline form and back and is found under "GTIN".
        Assert.Equal("04600000000001", kept.ToInline().ToDocumentItem().Properties["GTIN"]);
    }

    private sealed record Number(string InternalDocumentNumber) : IInternalDocumentNumber;
}
