namespace Platform.Receipts.Primitives.Documents.Modifiers;

/// <summary>Raw → <see cref="NormalizedReceipt"/>. See <see cref="Normalize"/>.</summary>
public static class ReceiptRawNormalizer
{
    /// <summary>Minor units per whole currency unit – the scale of <see cref="Money"/>'s formatting.</summary>
    public const long MinorUnitsPerCurrencyUnit = 100;

    /// <summary>
    /// The largest share of the larger of total and items sum that a mismatch not explained by printed modifiers
    /// may take before the receipt is rejected.
    /// </summary>
    public const decimal MaxUnexplainedMismatchShare = 0.10m;

    // One kopek: how far price × quantity may be from a line total and still agree with it.
    private const long LineTolerance = MinorUnitsPerCurrencyUnit / 100;

    /// <summary>
    /// Resolves <paramref name="raw"/> into a normalized receipt, and throws <see cref="TotalsMismatchException"/>
    /// where the mismatch between total and items is not explained and exceeds <see cref="MaxUnexplainedMismatchShare"/>.
    /// </summary>
    public static NormalizedReceipt Normalize(ReceiptRaw raw)
    {
        // Item discounts are negative and markups positive, so adding them gives the net modifier.
        var items = raw.Items.Select(Modifiers.Of).ToArray();

        // The check-level discount and markup combined, or null where neither is printed.
        var printedCheckModifier = raw.Discount == null && raw.Markup == null
            ? (long?)null
            : raw.Discount.GetValueOrDefault() + raw.Markup.GetValueOrDefault();

        // The hypothesis that leaves the least unexplained mismatch wins; on a tie the earlier one does.
        var reading = Hypotheses(items).Select(hypothesis => Read(raw.Total, items, hypothesis, printedCheckModifier)).
            OrderBy(x => x.Unexplained).First();
        // For example, total 100000 and items 95000 allow up to 10000 unexplained.
        var maxDiff = Math.Max(Math.Abs(raw.Total), Math.Abs(reading.ItemsAfter)) * MaxUnexplainedMismatchShare;

        // Strictly greater: a mismatch exactly at the limit is accepted.
        if (reading.Unexplained > maxDiff)
            throw new TotalsMismatchException(
                $"Total {Money(raw.Total)} differs from items sum {Money(reading.ItemsAfter)} by {Money(reading.Extra)}, " +
                $"not explained by printed modifiers ({Money(printedCheckModifier)}) and exceeding {MaxUnexplainedMismatchShare:P0} ({reading.Hypothesis.Name})");

        // A sub-ruble difference lands on the single item it rounds to a whole ruble; any other difference
        // is spread over the items by their totals.
        var totals = reading.After.ToArray();
        // The modifiers start from the printed item values under every hypothesis; the extra or
        // hidden amounts are added to them.
        var modifiers = items.Select(x => x.Discount.GetValueOrDefault() + x.Markup.GetValueOrDefault()).ToArray();
        // For example, with Extra -45 and totals [12345, 20000], only item 0 becomes whole
        // (12300), so it takes all 45.
        var rounded = RoundedItem(reading.Extra, totals);

        // The rounding moves both the item's total and its modifier, so the total still equals the
        // printed value plus the modifier.
        if (rounded is { } index)
        {
            totals[index] += reading.Extra;
            modifiers[index] += reading.Extra;
        }
        else if (reading.Extra != 0)
        {
            var spread = Allocate(reading.Extra, totals);
            for (var i = 0; i < totals.Length; i++)
            {
                totals[i] += spread[i];
                modifiers[i] += spread[i];
            }
        }
        else if (reading.Hidden != 0)
        {
            // The totals already add up, so a hidden part of the check modifier moves only the modifiers.
            var spread = Allocate(reading.Hidden, totals);
            for (var i = 0; i < totals.Length; i++)
                modifiers[i] += spread[i];
        }

        // The raw item total is kept next to the adjusted one; a zero modifier is stored as null.
        var normalizedItems = totals.Select((total, i) => new NormalizedItem(total, modifiers[i] == 0 ? null : modifiers[i], raw.Items[i].Total)).ToArray();
        var totalModifier = modifiers.Sum();

        // The check-level amount is reported only when it stays a separate on-check line, not when
        // it was absorbed as one item's rounding.
        var summary = new TotalsNormalization(
            TotalsNormalization.CurrentVersion,
            raw.Items.Where((item, i) => item.Total != totals[i]).Any(),
            reading.Role == CheckModifierRole.OnCheck && rounded == null ? reading.Extra : null);

        return new NormalizedReceipt(
            raw.Total,
            totalModifier == 0 ? null : totalModifier,
            normalizedItems,
            PrintedLines(raw, items, reading),
            rounded is { } item ? $"{reading.Describe()}; {Money(reading.Extra)} is the rounding of item {item + 1} «{items[item].Name}»" : reading.Describe(),
            reading.Unexplained > 0 ? $"Unexplained mismatch {Money(reading.Extra)} between total {Money(raw.Total)} and items sum {Money(reading.ItemsAfter)} is covered by a compensation modifier" : null,
            summary);
    }

    /// <summary>
    /// The single item whose non-whole total becomes a whole ruble once <paramref name="amount"/> is added, or
    /// <c>null</c> where the amount is zero, a ruble or more, or no single item fits.
    /// </summary>
    public static int? RoundedItem(long amount, IReadOnlyList<long> totals)
    {
        // An amount of a whole ruble or more is never treated as rounding.
        if (amount == 0 || Math.Abs(amount) >= MinorUnitsPerCurrencyUnit)
            return null;

        int? result = null;

        for (var i = 0; i < totals.Count; i++)
        {
            // For a negative total, % gives a negative remainder, which is non-zero exactly when
            // the total is fractional.
            var fractional = totals[i] % MinorUnitsPerCurrencyUnit != 0;
            var becomesWhole = (totals[i] + amount) % MinorUnitsPerCurrencyUnit == 0;

            if (fractional && becomesWhole)
            {
                // Two candidates make the choice ambiguous, so nothing is picked and the caller
                // spreads the amount instead.
                if (result != null)
                    return null;

                result = i;
            }
        }

        return result;
    }

    /// <summary>
    /// Spreads <paramref name="amount"/> over <paramref name="weights"/> in proportion to them, summing back to it
    /// exactly; the rounding remainder goes to the largest weight.
    /// </summary>
    public static long[] Allocate(long amount, IReadOnlyList<long> weights)
    {
        var result = new long[weights.Count];

        if (result.Length == 0 || amount == 0)
            return result;

        // Negative weights count as zero and get no proportional share.
        var nonNegativeWeights = weights.Select(w => Math.Max(w, 0L)).ToArray();
        var sum = nonNegativeWeights.Sum();

        // When no weight is positive, the first item takes the whole amount.
        if (sum == 0)
        {
            result[0] = amount;
            return result;
        }

        // For example, 100 over [1, 1, 1] gives 33 each, and the remainder of 1 goes to index 0.
        for (var i = 0; i < result.Length; i++)
            result[i] = (long)Math.Round(amount * (decimal)nonNegativeWeights[i] / sum, MidpointRounding.AwayFromZero);

        // IndexOf picks the first of equal largest weights.
        var biggest = Array.IndexOf(nonNegativeWeights, nonNegativeWeights.Max());
        result[biggest] += amount - result.Sum();

        return result;
    }

    // Per item, whether the printed discount and markup are already in the printed total: as the item's
    // own flags (or its hint) say, all included, or all excluded.
    private static IEnumerable<Hypothesis> Hypotheses(IReadOnlyList<Modifiers> items)
    {
        // Each flag falls back to the item's hint, then to "included".
        var model = new Hypothesis(
            "model flags",
            items.Select(x => x.DiscountIncluded ?? x.Hint ?? true).ToArray(),
            items.Select(x => x.MarkupIncluded ?? x.Hint ?? true).ToArray());

        var included = new Hypothesis("all included", Fill(items, true), Fill(items, true));
        var excluded = new Hypothesis("all excluded", Fill(items, false), Fill(items, false));

        yield return model;

        // A hypothesis only matters if it can be a different receipt.
        if (!model.SameAs(included))
            yield return included;

        // "All included" and "all excluded" can only coincide when there are no items.
        if (!model.SameAs(excluded) && !included.SameAs(excluded))
            yield return excluded;
    }

    private static bool[] Fill(IReadOnlyList<Modifiers> items, bool value) => items.Select(_ => value).ToArray();

    /// <summary>
    /// Scores one hypothesis: the item totals it implies, their sum, and how the difference to the paid total
    /// is explained by the printed check modifier, if at all.
    /// </summary>
    private static Reading Read(long paid, IReadOnlyList<Modifiers> items, Hypothesis hypothesis, long? printedCheckModifier)
    {
        // An included modifier adds nothing; an excluded one is added to the printed line total.
        var after = items.Select((x, i) => x.Total +
                                           (hypothesis.DiscountIncluded[i] ? 0 : x.Discount.GetValueOrDefault()) +
                                           (hypothesis.MarkupIncluded[i] ? 0 : x.Markup.GetValueOrDefault()))
                         .ToArray();
        var itemsAfter = after.Sum();
        var adjustment = items.Sum(x => x.Discount.GetValueOrDefault() + x.Markup.GetValueOrDefault());
        // Positive when more was paid than the items add up to.
        var difference = paid - itemsAfter;

        // An exact match always scores zero unexplained.
        if (difference == 0)
        {
            // The check modifier sums the item modifiers, possibly with a part not printed on any item.
            var hidden = printedCheckModifier is { } modifier ? modifier - adjustment : 0;
            var role = printedCheckModifier == null ? CheckModifierRole.None : hidden == 0 ? CheckModifierRole.SummaryOfItems : CheckModifierRole.SummaryOfHidden;

            return new Reading(hypothesis, after, itemsAfter, 0, hidden, 0, role);
        }

        // The printed check modifier may be the difference alone, or the item modifiers plus the
        // difference.
        if (printedCheckModifier is { } printed && (printed == difference || printed == adjustment + difference))
            return new Reading(hypothesis, after, itemsAfter, difference, 0, 0, CheckModifierRole.OnCheck);

        // |difference| is the score the hypotheses are ordered by.
        return new Reading(
            hypothesis,
            after,
            itemsAfter,
            difference,
            0,
            Math.Abs(difference),
            printedCheckModifier == null ? CheckModifierRole.NotPrinted : CheckModifierRole.Unexplained);
    }

    private static IReadOnlyList<PrintedLine> PrintedLines(ReceiptRaw raw, IReadOnlyList<Modifiers> items, Reading reading)
    {
        var result = new List<PrintedLine>();

        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            var adjustment = item.Discount.GetValueOrDefault() + item.Markup.GetValueOrDefault();
            var final = reading.After[i];
            var printed = final - adjustment; // what the till's last price line said

            // Where price × quantity agrees with the final total but not with the total before the modifier,
            // the line is shown at its final total without a modifier.
            var pricedAtFinal = adjustment != 0 && item.PriceQuantity is { } priceQuantity &&
                                Math.Abs(priceQuantity - final) <= LineTolerance &&
                                Math.Abs(priceQuantity - printed) > LineTolerance;

            // A line shows either its total before the modifier together with that modifier, or
            // its final total with no modifier.
            result.Add(!pricedAtFinal && adjustment != 0
                ? new PrintedLine(item.Name, item.Quantity, item.Price, printed, adjustment)
                : new PrintedLine(item.Name, item.Quantity, item.Price, final, null));
        }

        // The on-check amount becomes a separate line with a zero total, named by its sign.
        if (reading.Role == CheckModifierRole.OnCheck)
            result.Add(new PrintedLine(reading.Extra < 0 ? "скидка на чек" : "наценка на чек", null, null, 0, reading.Extra));

        return result;
    }

    // Minor units → rubles for diagnostics only.
    private static string Money(long? minorUnits) =>
        minorUnits is { } value ? (value / (decimal)MinorUnitsPerCurrencyUnit).ToString("0.00") : "none";

    // ------------------------------------------------------------------ helpers

    private sealed record Modifiers(string Name, decimal? Quantity, long? Price, long Total, long? Discount, long? Markup, bool? DiscountIncluded, bool? MarkupIncluded, bool? Hint, long? PriceQuantity)
    {
        public static Modifiers Of(ReceiptRawItem item)
        {
            // For example, 50000 × 0.35 gives 17500; a half is rounded away from zero.
            var priceQuantity = item.Price is { } price && item.Quantity is { } quantity ? (long)Math.Round(price * quantity, MidpointRounding.AwayFromZero) : (long?)null;
            var discount = item.Discount;
            var markup = item.Markup;
            var discountIncluded = item.DiscountIncludedInTotal;
            var markupIncluded = item.MarkupIncludedInTotal;

            // A total before discount that differs from the total carries the difference as a discount,
            // or, where it is positive and no markup is printed, as a markup – already in the total.
            if (discount == null && item.TotalWithoutDiscount is { } priced && priced != item.Total)
            {
                // For example, total 9000 against 10000 before discount gives a discount of -1000.
                // A positive difference is dropped when a markup is already printed.
                var difference = item.Total - priced;

                if (difference < 0)
                {
                    discount = difference;
                    discountIncluded = true;
                }
                else if (markup == null)
                {
                    markup = difference;
                    markupIncluded = true;
                }
            }
            else if (discount == null && item.DiscountPercent != null && priceQuantity != null && priceQuantity.Value > item.Total)
            {
                // A printed percent with price × quantity above the total: the difference is the discount,
                // already in the total.
                discount = item.Total - priceQuantity.Value;
                // Only the presence of the percent matters; its value is not used.
                discountIncluded = true;
            }

            // Price × quantity agreeing with the total less the modifiers hints that they are in the total;
            // agreeing with the total itself hints that they are not.
            var adjustment = discount.GetValueOrDefault() + markup.GetValueOrDefault();
            bool? hint = null;

            // For example, price × quantity 10000, total 9000 and discount -1000: 9000 - (-1000)
            // matches within one kopek, so the hint says the discount is included.
            if (adjustment != 0 && priceQuantity is { } level)
            {
                if (Math.Abs(level - (item.Total - adjustment)) <= LineTolerance)
                    hint = true;
                else if (Math.Abs(level - item.Total) <= LineTolerance)
                    hint = false;
            }

            return new Modifiers(item.Name, item.Quantity, item.Price, item.Total, discount, markup, discountIncluded, markupIncluded, hint, priceQuantity);
        }
    }

    /// <remarks>
    /// <see cref="SameAs"/> compares only the flags, by value; <see cref="Name"/> is meant for a message to a human.
    /// </remarks>
    private sealed record Hypothesis(string Name, bool[] DiscountIncluded, bool[] MarkupIncluded)
    {
        /// <summary>
        /// Record equality compares arrays by reference, so the flags are compared element by
        /// element here.
        /// </summary>
        public bool SameAs(Hypothesis other) => DiscountIncluded.SequenceEqual(other.DiscountIncluded) && MarkupIncluded.SequenceEqual(other.MarkupIncluded);
    }

    private sealed record Reading(Hypothesis Hypothesis, long[] After, long ItemsAfter, long Extra, long Hidden, long Unexplained, CheckModifierRole Role)
    {
        public string Describe() => $"items: {Hypothesis.Name}; check modifier: {Role}";
    }

    /// <remarks>
    /// How the printed check modifier relates to the difference between the paid total and the items sum.
    /// </remarks>
    private enum CheckModifierRole
    {
        None,
        SummaryOfItems,
        SummaryOfHidden,
        /// <summary>
        /// The only role whose Extra becomes its own printed line.
        /// </summary>
        OnCheck,
        NotPrinted,
        Unexplained,
    }
}
