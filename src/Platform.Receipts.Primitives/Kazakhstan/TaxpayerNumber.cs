/*
 * Checks a 12-digit taxpayer number and classifies it as a business or an individual number.
 * Classify parses the string into digits, requires the last digit to match ControlDigit, then
 * tests the business layout before the individual layout, so a number that fits both is reported
 * as Business.
 */
namespace Platform.Receipts.Primitives.Kazakhstan;

public static class TaxpayerNumber
{
    public const int Length = 12;

    private static readonly int[] PrimaryWeights = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
    private static readonly int[] SecondaryWeights = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 1, 2 };

    public static TaxpayerNumberKind? Classify(string? value)
    {
        var digits = ToDigits(value);
        // A null control digit never equals an int, so such numbers are rejected.
        if (digits is null || ControlDigit(digits) != digits[^1])
            return null;

        if (HasBusinessNumberStructure(digits))
            return TaxpayerNumberKind.Business;

        return HasIndividualNumberStructure(digits)
            ? TaxpayerNumberKind.Individual
            : null;
    }

    public static int? ControlDigit(IReadOnlyList<int> digits)
    {
        var primary = WeightedRemainder(digits, PrimaryWeights);
        // A first-pass remainder of 10 cannot be a single digit, so the sum is recomputed with the
        // shifted secondary weights.
        if (primary != 10)
            return primary;

        var secondary = WeightedRemainder(digits, SecondaryWeights);
        return secondary == 10 ? null : secondary;
    }

    public static bool HasBusinessNumberStructure(IReadOnlyList<int> digits)
    {
        var month = digits[2] * 10 + digits[3];
        var organizationType = digits[4];
        var registrar = digits[5];
        return month is >= 1 and <= 12
               && organizationType is >= 4 and <= 6
               && registrar is >= 0 and <= 3;
    }

    public static bool HasIndividualNumberStructure(IReadOnlyList<int> digits)
    {
        var gender = digits[6];
        if (gender is < 1 or > 6)
            return false;

        var year = digits[0] * 10 + digits[1];
        var month = digits[2] * 10 + digits[3];
        var day = digits[4] * 10 + digits[5];
        if (month is < 1 or > 12)
            return false;

        // Digits 1–2 select the 1800s, 3–4 the 1900s and 5–6 the 2000s; year 85 with digit 3 gives
        // 1985.
        var century = gender switch
        {
            1 or 2 => 1800,
            3 or 4 => 1900,
            _ => 2000
        };
        var fullYear = century + year;
        // DaysInMonth uses the full year, so 29 February passes only in leap years.
        return day is >= 1 && day <= DateTime.DaysInMonth(fullYear, month);
    }

    private static int[]? ToDigits(string? value)
    {
        var text = value?.Trim();
        // The value is trimmed first, so surrounding whitespace is accepted; the rest must be
        // exactly 12 ASCII digits.
        return text is not null && text.Length == Length && text.All(char.IsAsciiDigit)
            ? text.Select(c => c - '0').ToArray()
            : null;
    }

    private static int WeightedRemainder(IReadOnlyList<int> digits, IReadOnlyList<int> weights)
    {
        var sum = 0;
        // Only 11 weights exist, so the twelfth digit, the control digit, is left out of the sum.
        for (var index = 0; index < weights.Count; index++)
            sum += digits[index] * weights[index];

        return sum % 11;
    }
}
