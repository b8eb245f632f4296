namespace BeasBusiness.Others.Calendar;

/// <summary>
/// Calendar weeks of the factory calendar (written from its callers in FactoryCalendarService).
/// Days of the week count 1 = Monday … 7 = Sunday. A week starts on the first day of the week;
/// it belongs to the year, and takes the number, of the date its anchor day falls on, so week 1
/// is the week holding the first anchor day of the year. Week ids read yyyyww (202601).
/// </summary>
internal static class FactoryCalendarWeek
{
    private const int DaysPerWeek = 7;

    /// <summary>
    /// The fixed pair (first day of the week, anchor day) of calendar systems 1–3:
    /// 1 = Monday weeks, first week holds four days of the year (ISO 8601 / DIN 1355);
    /// 2 = Sunday weeks, first week holds 1 January; 3 = Monday weeks, first week holds 1 January.
    /// </summary>
    public static (int FirstDayOfWeek, int AnchorDay) FixedPair(int calendarSystem) => calendarSystem switch
    {
        1 => (1, 4),
        2 => (7, 6),
        3 => (1, 7),
        _ => throw new ArgumentOutOfRangeException(nameof(calendarSystem), calendarSystem, "Calendar systems 1 to 3 have a fixed pair.")
    };

    /// <summary>1 = Monday … 7 = Sunday.</summary>
    public static int IsoWeekday(DateTime date) => date.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)date.DayOfWeek;

    /// <summary>The week id (yyyyww) of a date, for weeks starting on <paramref name="firstDayOfWeek"/>.</summary>
    public static int Of(DateTime date, int anchorDay, int firstDayOfWeek)
    {
        var weekStart = date.Date.AddDays(-((IsoWeekday(date) - firstDayOfWeek + DaysPerWeek) % DaysPerWeek));
        var anchor = weekStart.AddDays((anchorDay - firstDayOfWeek + DaysPerWeek) % DaysPerWeek);
        return anchor.Year * 100 + (anchor.DayOfYear - 1) / DaysPerWeek + 1;
    }

    /// <summary>The week number part (ww) of a week id.</summary>
    public static int WeekPart(int weekId) => weekId % 100;

    /// <summary>One week id per day of the year, 1 January first.</summary>
    public static List<int> YearWeekIds(int year, int firstDayOfWeek, int anchorDay)
    {
        var first = new DateTime(year, 1, 1);
        var days = DateTime.IsLeapYear(year) ? 366 : 365;
        var ids = new List<int>(days);
        for (var i = 0; i < days; i++)
        {
            ids.Add(Of(first.AddDays(i), anchorDay, firstDayOfWeek));
        }
        return ids;
    }
}
