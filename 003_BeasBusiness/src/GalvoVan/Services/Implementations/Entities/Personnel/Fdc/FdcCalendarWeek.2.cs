using System.Globalization;

namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

/// <summary>
/// Rotation indexing for the FDC analyzer, based on calendar-week arithmetic (ISO year-week)
/// between an anchor date and the queried date, modulo the slot count.
/// </summary>
internal static class FdcCalendarWeek
{
    /// <summary>Concatenated ISO year + week-of-year (e.g. 2024-W43 → 202443).</summary>
    public static int Of(DateTime day) => ISOWeek.GetYear(day) * 100 + ISOWeek.GetWeekOfYear(day);

    /// <summary>Rotation slot (1..slotCount) the given date consults.</summary>
    public static int RotationIndex(DateTime day, DateTime anchor, int slotCount)
    {
        // The difference of the concatenated year-week values spans years unevenly; 202501 minus
        // 202452 gives 49, not 1.
        var weeksApart = Of(day) - Of(anchor);
        if (weeksApart < 0)
        {
            // Dates before the anchor are mirrored, so one week before and one week after land on
            // the same slot.
            weeksApart = -weeksApart;
        }
        // Very large distances collapse to 0 (→ slot slotCount).
        if (weeksApart > 1000)
        {
            weeksApart = 0;
        }
        // A remainder of 0 maps to slotCount to keep the result 1-based; e.g. 6 weeks with 3 slots
        // gives slot 3. slotCount 0 throws.
        var mod = weeksApart % slotCount;
        return mod == 0 ? slotCount : mod;
    }
}
