namespace BeasBusiness.Models.MrpScenario;

/// <summary>
/// Result of the planning-end date computation: the new horizon's end date, the factory
/// calendar's last date, and whether the horizon extends beyond the calendar.
/// </summary>
public class MrpPlanningEndDto
{
    /// <summary>The new horizon's end date.</summary>
    public DateOnly EndDate { get; set; }

    /// <summary>The last date of the factory calendar, if known.</summary>
    public DateOnly? CalendarMaxDate { get; set; }

    /// <summary>True when the new horizon extends past the factory calendar.</summary>
    public bool BeyondCalendar { get; set; }
}
