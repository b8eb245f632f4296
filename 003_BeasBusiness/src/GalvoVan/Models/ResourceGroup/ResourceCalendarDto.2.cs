namespace BeasBusiness.Models.ResourceGroup;

/// <summary>
/// API shape of a calendar day. The entity's DateId is exposed here under the name Date, so any
/// mapping code has to pair those two names by hand. CalendarInfo has no matching column in
/// ResourceCalendarDB, so it can only be set outside the entity mapping. Because the key parts
/// ResourceType and Resource are required, a DTO cannot be built without them, and they are what
/// identify the row on the way back.
/// </summary>
public class ResourceCalendarDto
{
    /// <summary>
    ///     Resource type.
    /// </summary>
    public required string ResourceType { get; set; }

    /// <summary>
    ///     Resource.
    /// </summary>
    public required string Resource { get; set; }

    /// <summary>
    ///     Date ID.
    /// </summary>
    public DateTime Date { get; set; }

    /// <summary>
    ///     Day start.
    /// </summary>
    public int? DayStart { get; set; }

    /// <summary>
    ///     Day end.
    /// </summary>
    public int? DayEnd { get; set; }

    /// <summary>
    ///     Capacity hours per day.
    /// </summary>
    public decimal? CapacityHoursPerDay { get; set; }

    /// <summary>
    ///     Machine person count.
    /// </summary>
    public decimal? MachinePersonCount { get; set; }

    /// <summary>
    ///     Group.
    /// </summary>
    public string? Group { get; set; }

    /// <summary>
    ///     Calendar week id.
    /// </summary>
    public int? CalendarWeekId { get; set; }

    /// <summary>
    ///     Interruption time.
    /// </summary>
    public decimal? InterruptionTime { get; set; }

    /// <summary>
    ///     Layer plan.
    /// </summary>
    public string? LayerPlan { get; set; }

    /// <summary>
    ///     Calendar percent.
    /// </summary>
    public decimal? CalendarPercent { get; set; }

    /// <summary>
    ///     Resource time.
    /// </summary>
    public decimal? ResourceTime { get; set; }

    /// <summary>
    ///     Calendar entry info text.
    /// </summary>
    public string? CalendarInfo { get; set; }
}
