/*
 * Builds a year's list of factory-calendar holiday entries, each with a date, a label and a
 * working-time percent, where 0 marks a full day off and 50 a half day. Movable feasts are placed
 * by day offsets from the Easter Sunday that Easter computes, while fixed dates are built
 * directly. Holiday wraps each entry into a DTO.
 */
using BeasBusiness.Models.Resource.FactoryCalendar;

namespace BeasBusiness.Others.Calendar;

internal static class FactoryCalendarHolidays
{
    private const int DayOff = 0;
    private const int HalfDay = 50;

    public static DateTime Easter(int year)
    {
        int century = year % 19;
        int leap = year % 4;
        int weekday = year % 7;
        int epact = (19 * century + 24) % 30;
        int offset = (2 * leap + 4 * weekday + 6 * epact + 5) % 7;
        // The day counts from March 22, so values 22 to 31 stay in March. For example, 2024 gives
        // epact 4, offset 5 and day 31, which is March 31.
        int day = 22 + epact + offset;

        if (day <= 31)
            return new DateTime(year, 3, day);

        // These two corrections move results that would land on April 25 or April 26 back by one
        // week, to April 18 and April 19.
        if (day == 56 && epact == 28 && century > 10)
            return new DateTime(year, 4, 18);

        if (day == 57)
            return new DateTime(year, 4, 19);

        return new DateTime(year, 4, day - 31);
    }

    public static List<FactoryCalendarHolidayDto> GermanPreset(int year)
    {
        var easter = Easter(year);
        var christmasEve = new DateTime(year, 12, 24);
        var newYearsEve = new DateTime(year, 12, 31);

        return
        [
            Holiday(new DateTime(year, 1, 1), "New Year's Day", DayOff),
            Holiday(easter.AddDays(-2), "Good Friday", DayOff),
            Holiday(easter.AddDays(1), "Easter Monday", DayOff),
            Holiday(new DateTime(year, 5, 1), "Labour Day", DayOff),
            Holiday(easter.AddDays(39), "Ascension Day", DayOff),
            Holiday(easter.AddDays(50), "Whit Monday", DayOff),
            Holiday(easter.AddDays(60), "Corpus Christi", DayOff),
            Holiday(new DateTime(year, 10, 3), "German Unity Day", DayOff),
            Holiday(new DateTime(year, 11, 1), "All Saints' Day", DayOff),
            Holiday(christmasEve, "Christmas Eve", HalfDayOnWeekdays(christmasEve)),
            Holiday(new DateTime(year, 12, 25), "Christmas Day", DayOff),
            Holiday(new DateTime(year, 12, 26), "Boxing Day", DayOff),
            Holiday(newYearsEve, "New Year's Eve", HalfDayOnWeekdays(newYearsEve)),
        ];
    }

    /// <summary>
    /// Christmas Eve and New Year's Eve are half days on weekdays, but full days off when they fall
    /// on a Saturday or Sunday.
    /// </summary>
    private static int HalfDayOnWeekdays(DateTime date) => date.DayOfWeek switch
    {
        DayOfWeek.Sunday or DayOfWeek.Saturday => DayOff,
        _ => HalfDay,
    };

    private static FactoryCalendarHolidayDto Holiday(DateTime date, string text, int percent) => new()
    {
        Date = date,
        Text = text,
        Percent = percent,
    };
}
