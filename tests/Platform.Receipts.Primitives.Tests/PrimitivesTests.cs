/*
 * Checks the small helpers: normalizing order and table numbers and reading them from properties,
 * finding a GTIN and serial number across several item JSON layouts, classifying taxpayer numbers
 * by structure and control digit, comparing receipt credentials within tolerances, comparing
 * localizations, and the dictionary, Guid and date extensions.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Core.Contracts.Receipt;
using Newtonsoft.Json.Linq;
using Platform.Receipts.Primitives.Documents;
using Platform.Receipts.Primitives.Gtin;
using Platform.Receipts.Primitives.Kazakhstan;
using Platform.Receipts.Primitives.Legacy;
using Platform.Receipts.Primitives.Localizations;

namespace Platform.Receipts.Primitives.Tests;

public class PrimitivesTests
{
    [Fact]
    public void OrderAndTableNumbersAreComparedWithoutTheirLabels()
    {
        // Labels are removed, leading zeros dropped ("005" becomes "5", "000" becomes "0") and
        // letters lower-cased ("Т-05" becomes "т05"); when nothing is left, the result is null.
        Assert.Equal(["5", "т05", "0", null], new[] { "Заказ №005", " Стол Т-05", "order 000", "№ " }.Select(OrderRequisites.Normalize));

        // The key is matched regardless of case, and the text in the Newtonsoft value is
        // normalized from "Заказ 12" to "12".
        Assert.Equal("12", OrderRequisites.ReadOrderNumber(new Dictionary<string, object?> { ["OrderNumber"] = new JValue("Заказ 12") }));
        Assert.Equal("7", OrderRequisites.ReadTableNumber(new Dictionary<string, object?> { ["tableNumber"] = JsonDocument.Parse("7").RootElement }));
        Assert.Equal("3", OrderRequisites.ReadText(new Dictionary<string, object?> { ["tableNumber"] = 3L }, "tableNumber"));
        // A long is read as text, but a boolean gives null.
        Assert.Null(OrderRequisites.ReadText(new Dictionary<string, object?> { ["tableNumber"] = true }, "tableNumber"));
    }

    [Fact]
    public void GtinIsTakenFromTheFirstLayoutThatHoldsIt()
    {
        // A productCode object takes precedence over a top-level gtin; a numeric Gtin comes back
        // without its leading zero, and " B2 " is trimmed.
        var items = new ReceiptItemGtin(JsonNode.Parse("""
            {"Items": [
              {"productCode": {"gtin": "04600000000001", "sernum": "A1"}, "gtin": "ignored"},
              {"markCode": {"Gtin": 4600000000002, "sn": " B2 "}},
              {"productCodeNew": {"kmk": {"gtin": "04600000000003"}}},
              {"serialNumber": "C4"},
              {"name": "Хлеб"}
            ]}
            """)!).GetToPosition();

        Assert.Equal(
            [(0, new("04600000000001", "A1")), (1, new("4600000000002", "B2")), (2, new("04600000000003", null)), (3, new(null, "C4")), (4, new ReceiptItemProperties(null, null))],
            items);
        // JSON with no Items gives no positions.
        Assert.Empty(new ReceiptItemGtin("{}").GetToPosition());
    }

    [Fact]
    public void TaxpayerNumberIsClassifiedByItsStructureAndControlDigit()
    {
        // Surrounding spaces are ignored.
        Assert.Equal(TaxpayerNumberKind.Individual, TaxpayerNumber.Classify(" 900101300007 "));
        Assert.Equal(TaxpayerNumberKind.Individual, TaxpayerNumber.Classify("900101300811"));
        Assert.Equal(TaxpayerNumberKind.Business, TaxpayerNumber.Classify("080540000011"));
        // The number differs from the valid " 900101300007 " only in its last digit, so the
        // control digit fails.
        Assert.Null(TaxpayerNumber.Classify("900101300008"));
        Assert.Null(TaxpayerNumber.Classify("900230300019"));
        // Some 11-digit prefixes have no control digit at all, and the result is then null.
        Assert.Null(TaxpayerNumber.ControlDigit([9, 0, 0, 1, 0, 1, 3, 0, 0, 8, 0]));
    }

    [Fact]
    public void ReceiptCredentialsAreEquivalentWithinTheirTolerances()
    {
        // The fiscal sign is wider than 32 bits.
        var credentials = new ReceiptCredentials
        {
            OperationType = 1, FiscalDriveNumber = "9960440300000001", FiscalDocumentNumber = 4521,
            FiscalSign = 0x1_2345_6789, TotalSum = 30000, DateTime = new DateTime(2026, 11, 20, 13, 45, 10)
        };

        // A sign that keeps only the low 32 bits, 0x2345_6789, still matches, and so does a time 5
        // hours earlier.
        Assert.True(credentials.IsEquivalent(credentials with { FiscalSign = 0x2345_6789, DateTime = credentials.DateTime.AddHours(-5) }));
        // A time 7 hours later does not match, and neither does a total that differs by 100.
        Assert.False(credentials.IsEquivalent(credentials with { DateTime = credentials.DateTime.AddHours(7) }));
        Assert.False(credentials.IsEquivalent(credentials with { TotalSum = 30100 }));
        // The low bits must match exactly: 0x…89 against 0x…88.
        Assert.False(ReceiptCredentialsExtensions.IsFiscalSignEquivalent(0x1_2345_6789, 0x1_2345_6788));
    }

    [Fact]
    public void LocalizationsAreEqualIgnoringCase()
    {
        Assert.True(Localization.Kazakhstan.IsEqual(new Localization("KAZ", "Rus")));
        Assert.False(Localization.Kazakhstan.IsEqual(Localization.Russian));
    }

    [Fact]
    public void HelpersDoWhatTheirNamesSay()
    {
        IReadOnlyDictionary<string, int> dictionary = new Dictionary<string, int> { ["b"] = 2, ["c"] = 3 };

        // The first key present wins: "a" is missing, so the value under "b", 2, is returned.
        Assert.Equal(2, dictionary.GetValueOrDefaultCascade("a", "b", "c"));
        Assert.Equal(0, dictionary.GetValueOrDefaultCascade("a"));
        Assert.True(dictionary.ContainsKeys("b", "c"));
        Assert.False(dictionary.ContainsKeys("b", "a"));
        // The bytes are read in order as written in the Guid's text, unlike the Guid(byte[])
        // constructor, which reverses the first three groups.
        Assert.Equal(new Guid("00010203-0405-0607-0809-0a0b0c0d0e0f"), GuidExtensions.FromByteArray([0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15]));
        Assert.Throws<ArgumentOutOfRangeException>(() => GuidExtensions.FromByteArray(new byte[15]));
        Assert.Equal(DateTimeKind.Unspecified, DateTime.UtcNow.ToDocumentCreatedAt().Kind);
        // A +5 offset keeps the clock time 13:45:10 instead of converting to UTC.
        Assert.Equal(new DateTime(2026, 11, 20, 13, 45, 10), new DateTimeOffset(2026, 11, 20, 13, 45, 10, TimeSpan.FromHours(5)).ToDocumentCreatedAt());
    }
}
