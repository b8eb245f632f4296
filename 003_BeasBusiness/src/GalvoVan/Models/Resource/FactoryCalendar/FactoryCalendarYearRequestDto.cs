/*
 * Defines the input and output of generating a calendar year. The request gives the year, calendar
 * system, optional week-start settings, an overwrite flag, a pattern and percent per weekday, and
 * dated holidays; the result reports the year and a day count.
 */
namespace BeasBusiness.Models.Resource.FactoryCalendar;

/// <summary>Payload fuer die Kalendergenerierung eines Jahres. FirstDayOfWeek/
/// FirstWeekAnchorDay sind optional.</summary>
public class FactoryCalendarYearRequestDto
{
    public int Year { get; set; }
    /// <summary>
    /// CalendarSystem is 1 unless the caller sets it.
    /// </summary>
    public int CalendarSystem { get; set; } = 1;
    public int? FirstDayOfWeek { get; set; }
    public int? FirstWeekAnchorDay { get; set; }
    public bool Overwrite { get; set; }
    /// <summary>
    /// Both lists start empty rather than null, so a request without weekdays or holidays can be
    /// enumerated directly.
    /// </summary>
    public List<FactoryCalendarWeekdayDto> Weekdays { get; set; } = [];
    public List<FactoryCalendarHolidayDto> Holidays { get; set; } = [];
}

public class FactoryCalendarWeekdayDto
{
    public required string DayPatternId { get; set; }
    public int Percent { get; set; }
}

public class FactoryCalendarHolidayDto
{
    public DateTime Date { get; set; }
    public required string Text { get; set; }
    public int Percent { get; set; }
}

/// <summary>Ergebnis eines Erzeugungslaufs.</summary>
public class FactoryCalendarYearResultDto
{
    public int Year { get; set; }
    public int Days { get; set; }
}
