/*
 * Checks how ReceiptRawNormalizer makes a raw receipt's items add up to its total. A check-level
 * modifier is spread over the items in proportion to their totals, and an item discount counts
 * according to its flag. A difference smaller than a ruble is put on the one item it fits, with a
 * warning, and a gap past ten percent throws. The last tests cover Allocate and how the results
 * are written into property dictionaries and read back from Newtonsoft or System.Text.Json values.
 */
using System.Text.Json;
using Newtonsoft.Json.Linq;
using Platform.Receipts.Primitives.Documents.Modifiers;

namespace Platform.Receipts.Primitives.Tests;

public class NormalizationTests
{
    /// <summary>
    /// Every item has the same name, so only the total, the discount and the flag saying whether
    /// the discount is already in the total vary.
    /// </summary>
    private static ReceiptRawItem Item(long total, long? discount = null, bool? included = null) =>
        new("Хлеб", null, null, total, null, discount, null, null, included, null);

    [Fact]
    public void CheckDiscountIsSpreadOverTheItems()
    {
        // The check modifier of -100 is split 600:400 into -60 and -40, leaving 540 and 360, which
        // add up to the total of 900.
        var receipt = ReceiptRawNormalizer.Normalize(new ReceiptRaw(900, null, -100, null, [Item(600), Item(400)]));

        Assert.Equal([new NormalizedItem(540, -60, 600), new NormalizedItem(360, -40, 400)], receipt.Items);
        Assert.Equal(new TotalsNormalization(1, true, -100), receipt.Normalization);
        // The check discount is printed as a separate last line, with 0 and -100.
        Assert.Equal(new PrintedLine("скидка на чек", null, null, 0, -100), receipt.PrintedLines[^1]);
        Assert.Null(receipt.Warning);
    }

    [Fact]
    public void CheckDiscountBeyondTheItemDiscountsMovesOnlyTheModifiers()
    {
        // The item already comes to 900 after its included -100, so its total stays and only its
        // modifier grows to -150, and no check-level adjustment is recorded.
        var receipt = ReceiptRawNormalizer.Normalize(new ReceiptRaw(900, null, -150, null, [Item(900, -100, true)]));

        Assert.Equal([new NormalizedItem(900, -150, 900)], receipt.Items);
        Assert.Equal(new TotalsNormalization(1, false, null), receipt.Normalization);
    }

    [Fact]
    public void ItemDiscountCountsAsItsFlagSays()
    {
        // When the discount is not included, 1000 - 100 gives the receipt total of 900, so the
        // item total becomes 900.
        var excluded = ReceiptRawNormalizer.Normalize(new ReceiptRaw(900, null, null, null, [Item(1000, -100, false)]));
        var included = ReceiptRawNormalizer.Normalize(new ReceiptRaw(1000, null, null, null, [Item(1000, -100, true)]));

        Assert.Equal(new NormalizedItem(900, -100, 1000), Assert.Single(excluded.Items));
        // The printed line keeps the raw 1000 and -100.
        Assert.Equal(new PrintedLine("Хлеб", null, null, 1000, -100), Assert.Single(excluded.PrintedLines));
        Assert.Equal(new NormalizedItem(1000, -100, 1000), Assert.Single(included.Items));
    }

    [Fact]
    public void SubRubleDifferenceRoundsTheOneItemItFitsWithAWarning()
    {
        // The items add up to 30050 against 30000; only 10050 can absorb the -50, so it becomes
        // 10000.
        var receipt = ReceiptRawNormalizer.Normalize(new ReceiptRaw(30000, null, null, null, [Item(10050), Item(20000)]));

        Assert.Equal([new NormalizedItem(10000, -50, 10050), new NormalizedItem(20000, null, 20000)], receipt.Items);
        Assert.EndsWith("is the rounding of item 1 «Хлеб»", receipt.Interpretation);
        Assert.Contains("compensation modifier", receipt.Warning);
        // When two items could each absorb the -50, no item is chosen.
        Assert.Null(ReceiptRawNormalizer.RoundedItem(-50, [10050, 20050]));
    }

    [Fact]
    public void MismatchPastTenPercentThrows()
    {
        // Items of 2000 against a total of 1000 are far past the ten-percent limit.
        var exception = Assert.Throws<TotalsMismatchException>(() =>
            ReceiptRawNormalizer.Normalize(new ReceiptRaw(1000, null, null, null, [Item(2000)])));

        Assert.EndsWith("(model flags)", exception.Message);
    }

    [Fact]
    public void AllocateSumsBackExactly()
    {
        // 100 over three equal weights gives 33 each, and the leftover 1 goes to the first, so the
        // parts still add up to 100.
        Assert.Equal([34, 33, 33], ReceiptRawNormalizer.Allocate(100, [1, 1, 1]));
        // With all-zero weights the whole amount goes to the first part.
        Assert.Equal([5, 0], ReceiptRawNormalizer.Allocate(5, [0, 0]));
    }

    [Fact]
    public void NormalizationIsWrittenIntoAndReadFromProperties()
    {
        var properties = new Dictionary<string, object> { ["retailName"] = "Shop" };
        // The item's total changed from 1000 to 900, so its original total is recorded in the
        // properties.
        var item = new NormalizedItem(900, -100, 1000).ApplyProperties(properties);
        var receipt = new NormalizedReceipt(900, -100, [], [], "", "", new TotalsNormalization(1, true, -100)).ApplyProperties(item);

        Assert.Equal(1000, OriginalTotal.Of(item, 900));
        // With nothing changed, the same dictionary instance is returned.
        Assert.Same(properties, new NormalizedItem(900, null, 900).ApplyProperties(properties));
        // The receipt-level properties are built from the item's, yet OriginalTotal.Read finds
        // nothing in them.
        Assert.Null(OriginalTotal.Read(receipt));
        Assert.Equal(new TotalsNormalization(1, true, -100), TotalsNormalization.Read(receipt));
    }

    [Fact]
    public void PropertiesAreReadFromEitherJsonTree()
    {
        const string json = """{"version": 1, "totalsAdjusted": true, "checkModifier": -100}""";
        Dictionary<string, object> Properties(object value) => new() { ["totalsNormalization"] = value, ["originalTotal"] = value };

        Assert.Equal(new TotalsNormalization(1, true, -100), TotalsNormalization.Read(Properties(JObject.Parse(json))));
        Assert.Equal(new TotalsNormalization(1, true, -100), TotalsNormalization.Read(Properties(JsonDocument.Parse(json).RootElement)));
        // A string holding JSON text is not parsed; only JSON tree values are read.
        Assert.Throws<FormatException>(() => TotalsNormalization.Read(Properties("{}")));

        Assert.Equal(1000, OriginalTotal.Read(Properties(new JValue(1000L))));
        Assert.Equal(1000, OriginalTotal.Read(Properties(JsonDocument.Parse("1000").RootElement)));
        // A decimal is accepted, but the string "1000" is not.
        Assert.Equal(1000, OriginalTotal.Read(Properties(1000.0m)));
        Assert.Throws<FormatException>(() => OriginalTotal.Read(Properties("1000")));
    }
}
