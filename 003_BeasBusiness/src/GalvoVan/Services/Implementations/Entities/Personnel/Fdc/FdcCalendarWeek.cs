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
    /// The distance is counted in whole ISO weeks between day and anchor. A distance of the
    /// packed yyyyww values above 1000 is treated as no anchor at all.
    /// </summary>
    public static int RotationIndex(DateTime day, DateTime anchor, int slotCount)
    {
        // Packed yyyyww values are not a week count across a year boundary (202501 - 202452 = 49,
        // not 1), so they only decide the cut-off below; the distance is counted from week starts.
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
        else
        {
            diff = Math.Abs((WeekStart(day) - WeekStart(anchor)).Days) / 7;
        }

        // With 3 slots, distances 0, 1, 2 and 3 give slots 3, 1, 2 and 3. A slotCount of 0 would
        // throw DivideByZeroException here.
        int index = diff % slotCount;
        return index == 0 ? slotCount : index;
    }

    private static DateTime WeekStart(DateTime day) =>
        ISOWeek.ToDateTime(ISOWeek.GetYear(day), ISOWeek.GetWeekOfYear(day), DayOfWeek.Monday);
}
