/*
 * Carries one factory calendar day: its date, week and weekday numbers, working-day value and six
 * capacity percentages, plus who created and last changed it. Only DayPatternId and DateId must be
 * set at construction; the remaining values may stay null or zero.
 */
namespace BeasBusiness.Models.Resource.FactoryCalendar;

/// <summary>
/// Read-Model fuer einen Fabrikkalender-Tag aus BEAS_KAL, inkl. der
/// Systemtracking-Felder.
/// </summary>
public class FactoryCalendarDto
{
    public decimal DayNumber { get; set; }
    public required DateTime DateId { get; set; }
    public decimal CalendarWeekId { get; set; }
    public decimal? DayOfWeek { get; set; }
    /// <summary>
    /// WorkingDay is a decimal while the capacity percentages are ints; FactoryCalendarDomain
    /// checks these same fields against 0 to 100.
    /// </summary>
    public decimal? WorkingDay { get; set; }
    public int? CapacityPercent { get; set; }
    public required string DayPatternId { get; set; }
    public int? CapacityPercent2 { get; set; }
    public int? CapacityPercent3 { get; set; }
    public int? CapacityPercent4 { get; set; }
    public int? CapacityPercent5 { get; set; }
    public int? CapacityPercent6 { get; set; }
    public string? Info { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
