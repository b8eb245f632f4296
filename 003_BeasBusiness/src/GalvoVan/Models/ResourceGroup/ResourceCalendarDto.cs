/*
 * Presents one resource calendar day to callers; it mirrors the table mapping but names the date
 * Date and adds CalendarInfo, which has no column in that mapping.
 */
namespace BeasBusiness.Models.ResourceGroup;

public class ResourceCalendarDto
{
    public required string ResourceType { get; set; }
    public required string Resource { get; set; }
    public DateTime Date { get; set; }
    public int? DayStart { get; set; }
    public int? DayEnd { get; set; }
    public decimal? CapacityHoursPerDay { get; set; }
    public decimal? MachinePersonCount { get; set; }
    public string? Group { get; set; }
    public int? CalendarWeekId { get; set; }
    public decimal? InterruptionTime { get; set; }
    public string? LayerPlan { get; set; }
    public decimal? CalendarPercent { get; set; }
    public decimal? ResourceTime { get; set; }
    public string? CalendarInfo { get; set; }
}
