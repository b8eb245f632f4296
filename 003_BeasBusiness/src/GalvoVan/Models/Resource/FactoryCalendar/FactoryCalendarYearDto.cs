namespace BeasBusiness.Models.Resource.FactoryCalendar;

/// <summary>
/// Jahresuebersicht fuer den Kalender: Anzahl Tage, Feiertage,
/// geaenderte Tage und letztes Aenderungsdatum.
/// </summary>
public class FactoryCalendarYearDto
{
    public int Year { get; set; }
    /// <summary>
    /// Days, HolidayDays and ModifiedDays are counts for the year, and LastModified is null when
    /// nothing is dated.
    /// </summary>
    public int Days { get; set; }
    public int HolidayDays { get; set; }
    public int ModifiedDays { get; set; }
    public DateTime? LastModified { get; set; }
}
