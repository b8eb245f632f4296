namespace BeasBusiness.Models.Personnel;

/// <summary>
/// One date-time matrix day. A date absent from the matrix has no plan for that person.
/// </summary>
public class PersonnelCalendarDayDto
{
    /// <summary>Calendar date (no time part).</summary>
    public required DateTime Date { get; set; }

    /// <summary>Planned minutes.</summary>
    public int? PlanMinutes { get; set; }

    /// <summary>Planned availability minutes.</summary>
    public int? AvailableMinutes { get; set; }

    /// <summary>Booking total minutes.</summary>
    public int? AttendanceMinutes { get; set; }

    /// <summary>Booking start.</summary>
    public DateTime? AttendanceFrom { get; set; }

    /// <summary>
    /// Booking end. All minute fields are nullable ints, so a day without bookings can carry null
    /// rather than 0.
    /// </summary>
    public DateTime? AttendanceTo { get; set; }

    /// <summary>Plan - attendance in minutes.</summary>
    public int? DifferenceMinutes { get; set; }

    /// <summary>Shift id.</summary>
    public string? ShiftId { get; set; }

    /// <summary>Absence-reason id.</summary>
    public string? AbsenceId { get; set; }
}
