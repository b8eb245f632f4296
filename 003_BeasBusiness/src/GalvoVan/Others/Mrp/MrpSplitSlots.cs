using BeasBusiness.Models.MrpProposal;

namespace BeasBusiness.Others.Mrp;

/// <summary>
/// Computes the split-slot table behind an MRP proposal: a fixed list of time buckets, the
/// shortage each bucket accumulates on the suggestion's ledger, the bucket's sized quantity and
/// the bucket's date.
/// </summary>
/// <remarks>
/// The position list is never trimmed: a bucket without a sized quantity is reported as
/// <see langword="null"/> rather than hidden, and the table always carries
/// <see cref="SlotCount"/> rows. The first bucket catches everything up to the end of the first
/// period; afterwards each split contributes its own buckets:
/// <list type="bullet">
/// <item><description>day — the first bucket ends today, then one bucket per company workday;</description></item>
/// <item><description>week / 2 weeks — the first bucket ends on the following Sunday, then successive
/// seven / fourteen day buckets;</description></item>
/// <item><description>month — the first bucket ends on the month end, then successive calendar months.</description></item>
/// </list>
/// Each bucket's shortage is netted against the shortage already covered by the buckets before it,
/// and the quantity a sizing brings beyond a bucket's need is carried over to the following buckets.
/// </remarks>
internal static class MrpSplitSlots
{
    /// <summary>The fixed number of buckets every slot table carries.</summary>
    public const int SlotCount = 15;

    /// <summary>The decimals a sized figure is rounded to — the canonical quantity precision.</summary>
    private const int QuantityDecimals = 6;

    /// <summary>The start of the first bucket, so that every earlier date falls into it.</summary>
    private static readonly DateOnly LedgerStart = new(1900, 1, 1);

    /// <summary>Builds the slot table for a suggestion's detail lines.</summary>
    /// <param name="split">the split selector: <c>T</c> day, <c>W</c> week, <c>2</c> fortnight, <c>M</c> month</param>
    /// <param name="today">the end of the first day bucket and the fallback date</param>
    /// <param name="calendar">the company calendar</param>
    /// <param name="lines">the suggestion's detail lines with their running balance</param>
    /// <param name="minimum">the minimum order quantity; absent means no rule</param>
    /// <param name="multiple">the order multiple; absent means no rule</param>
    public static IReadOnlyList<MrpSplitSlotDto> Compute(
        string split,
        DateOnly today,
        IReadOnlyDictionary<DateOnly, bool> calendar,
        IReadOnlyList<MrpProposalSizer.DetailLine> lines,
        decimal? minimum,
        decimal? multiple)
    {
        var buckets = Buckets(split, today, calendar);
        var shortages = Shortages(buckets, lines, today);
        NetAgainstEarlierSlots(shortages);
        var quantities = SizeSlots(shortages, minimum, multiple);
        return buckets
            .Select((bucket, index) => new MrpSplitSlotDto
            {
                Date = SlotDate(index, bucket, today, calendar).ToDateTime(TimeOnly.MinValue),
                Quantity = quantities[index],
            })
            .ToList();
    }

    /// <summary>The <see cref="SlotCount"/> buckets of the split, the first one reaching back to <see cref="LedgerStart"/>.</summary>
    internal static IReadOnlyList<Bucket> Buckets(string split, DateOnly today, IReadOnlyDictionary<DateOnly, bool> calendar)
    {
        // Week and fortnight both start from the same first bucket, which ends on the coming
        // Sunday. Only later buckets differ in length.
        var end = split switch
        {
            "T" => today,
            "W" or "2" => EndOfWeek(today),
            "M" => EndOfMonth(today),
            _ => throw new ArgumentException($"Unknown split '{split}': use T (day), W (week), 2 (two weeks) or M (month)."),
        };

        var buckets = new List<Bucket> { new(LedgerStart, end) };
        while (buckets.Count < SlotCount)
        {
            var nextFrom = buckets[^1].To.AddDays(1);
            // Each bucket starts the day after the previous one ends, so the buckets never overlap
            // and leave no gap. A day bucket ends on the first workday from its start, which
            // swallows the non-workdays before it.
            buckets.Add(new Bucket(nextFrom, BucketEnd(split, nextFrom, calendar)));
        }

        return buckets;
    }

    /// <summary>
    /// Any split other than T, W and 2 falls to month here. Buckets() has already rejected unknown
    /// selectors before this is reached.
    /// </summary>
    private static DateOnly BucketEnd(string split, DateOnly from, IReadOnlyDictionary<DateOnly, bool> calendar) => split switch
    {
        "T" => MrpPlanningEndCalendar.AddWorkdays(from, 0, calendar),
        "W" => from.AddDays(6),
        "2" => from.AddDays(13),
        _ => EndOfMonth(from),
    };

    /// <summary>The Sunday ending the week a day belongs to.</summary>
    private static DateOnly EndOfWeek(DateOnly day) => day.AddDays((7 - (int)day.DayOfWeek) % 7);

    /// <summary>The last day of the month a day belongs to.</summary>
    private static DateOnly EndOfMonth(DateOnly day) => new(day.Year, day.Month, DateTime.DaysInMonth(day.Year, day.Month));

    /// <summary>
    /// Each bucket's shortage: the negative part of the running balance of the last position (in
    /// position order) that falls due in the bucket; a position without a date falls due today.
    /// </summary>
    private static decimal[] Shortages(IReadOnlyList<Bucket> buckets, IReadOnlyList<MrpProposalSizer.DetailLine> lines, DateOnly today)
    {
        var shortages = new decimal[buckets.Count];
        foreach (var line in lines.OrderBy(l => l.Position))
        {
            var day = line.Date is { } datetime ? DateOnly.FromDateTime(datetime) : today;
            // A date after the last bucket gets -1 and is dropped, so demand beyond the table
            // never reaches the sizing.
            var index = IndexOf(buckets, day);
            if (index >= 0)
            {
                // A later position in the same bucket overwrites an earlier one, because the last
                // running balance already includes the earlier demand. A positive balance gives 0.
                shortages[index] = Math.Max(0, -(line.Balance ?? 0));
            }
        }

        return shortages;
    }

    private static int IndexOf(IReadOnlyList<Bucket> buckets, DateOnly day)
    {
        for (var index = 0; index < buckets.Count; index++)
        {
            if (buckets[index].Holds(day))
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Nets each bucket's shortage against the shortage the buckets before it already cover, so
    /// that each bucket keeps only the part that is new.
    /// </summary>
    private static void NetAgainstEarlierSlots(decimal[] shortages)
    {
        // This assumes SlotCount is at least 1, since bucket 0 is read without a check.
        var coveredByEarlierSlots = shortages[0];
        for (var index = 1; index < shortages.Length; index++)
        {
            // The running balances are cumulative, so a later bucket's shortage includes what
            // earlier buckets already report. For example, shortages 10, 25, 25 become 10, 15, 0.
            shortages[index] = Math.Max(shortages[index] - coveredByEarlierSlots, 0);
            coveredByEarlierSlots += shortages[index];
        }
    }

    /// <summary>
    /// Sizes every bucket: a bucket still exceeding the previous buckets' leftovers gets a MIN/MULT
    /// sized quantity, and what the batch brings above the shortage becomes the leftover the next
    /// buckets consume.
    /// </summary>
    private static decimal?[] SizeSlots(decimal[] shortages, decimal? minimum, decimal? multiple)
    {
        var slots = new decimal?[shortages.Length];
        decimal leftover = 0;

        for (var index = 0; index < shortages.Length; index++)
        {
            var total = shortages[index];
            // Leftover is what earlier batches brought beyond their own need. Only the part it
            // does not cover is sized again.
            var unplanned = total - leftover;
            if (unplanned <= 0)
            {
                // The bucket is covered by leftovers of buckets before it; what remains is
                // carried on to the next bucket.
                leftover = Math.Max(0, leftover - total);
                continue;
            }

            var needed = unplanned;
            // The minimum is applied before the multiple, so the result is rounded up to a
            // multiple of a raised figure. For example, a shortage of 3 with min 10 and mult 4
            // gives 12.
            if (minimum is { } min && needed < min)
            {
                needed = min;
            }

            // A zero or negative multiple is ignored. The quantity only rounds up, never down.
            if (multiple is { } mult && mult > 0 && needed % mult > 0)
            {
                needed += mult - (needed % mult);
            }

            // For example, unplanned 3 sized up to 12 leaves a leftover of 9 for the following
            // buckets. Rounding to six decimals stops a decimal remainder from drifting across
            // buckets.
            leftover = Math.Max(0, Math.Round(needed - (total - leftover), QuantityDecimals, MidpointRounding.AwayFromZero));
            slots[index] = needed;
        }

        return slots;
    }

    /// <summary>
    /// The date shown for a slot: today for the first slot, otherwise the first company workday
    /// from the bucket's start.
    /// </summary>
    private static DateOnly SlotDate(int index, Bucket bucket, DateOnly today, IReadOnlyDictionary<DateOnly, bool> calendar) =>
        index == 0 ? today : MrpPlanningEndCalendar.AddWorkdays(bucket.From, 0, calendar);

    /// <summary>One bucket of the split-slot table: an inclusive date range.</summary>
    internal readonly record struct Bucket(DateOnly From, DateOnly To)
    {
        /// <summary>Whether the bucket's range holds a day.</summary>
        public bool Holds(DateOnly day) => day >= From && day <= To;
    }
}
