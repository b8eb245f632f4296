using System;
using System.Globalization;

namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

/// <summary>
/// ISO calendar week of a date.
/// </summary>
internal static class FdcCalendarWeek
{
    /// <summary>ISO year and ISO week packed as yyyyww, for cheap comparison.</summary>
    public static int Of(DateTime day) => ISOWeek.GetYear(day) * 100 + ISOWeek.GetWeekOfYear(day);

    /// <summary>
    /// Position inside a repeating list of <paramref name="slotCount"/> slots: 1..slotCount.
    ///
    /// The distance is taken between the packed yyyyww values of day and anchor. A distance
    /// above 1000 is treated as no anchor at all.
    /// </summary>
    public static int RotationIndex(DateTime day, DateTime anchor, int slotCount)
    {
        // Packed yyyyww values are not a week count across a year boundary. ISO week 1 of 2025
        // minus week 52 of 2024 gives 202501 - 202452 = 49, not 1.
        int diff = Of(day) - Of(anchor);
        if (diff < 0)
        {
            diff = -diff;
        }

        // A distance beyond 1000 spans roughly ten years or more, and it is reset to the anchor's
        // own slot.
        if (diff > 1000)
        {
            diff = 0;
        }

        // With 3 slots, distances 0, 1, 2 and 3 give slots 3, 1, 2 and 3. A slotCount of 0 would
        // throw DivideByZeroException here.
        int index = diff % slotCount;
        return index == 0 ? slotCount : index;
    }
}
