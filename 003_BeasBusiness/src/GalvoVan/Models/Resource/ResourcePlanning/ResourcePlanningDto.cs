/*
 * Shapes one resource planning period for callers. It has the same fields as ResourcePlanningDB,
 * but the day start and end are strings here.
 */
using System.Text.Json.Serialization;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Models.Resource.ResourcePlanning;

public class ResourcePlanningDto
{
    public required string Resource { get; set; }

    /// <summary>
    /// DateFrom and DateTo are not nullable. A missing value becomes DateTime.MinValue, and both
    /// pass through WallClockDateTimeConverter.
    /// </summary>
    [JsonConverter(typeof(WallClockDateTimeConverter))]
    public DateTime DateFrom { get; set; }

    [JsonConverter(typeof(WallClockDateTimeConverter))]
    public DateTime DateTo { get; set; }

    public decimal? CapacityHoursPerDay { get; set; }
    public decimal? MachinePersonCount { get; set; }
    public string? Reason { get; set; }
    public string? CheckCalendar { get; set; }
    /// <summary>
    /// These are strings here but integers in ResourcePlanningDB, so a conversion is needed in both
    /// directions.
    /// </summary>
    public string? DayStart { get; set; }
    public string? DayEnd { get; set; }

    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
