namespace BeasBusiness.Models.Resource.FactoryCalendar;

/// <summary>
/// System-Parameter: die sechs Fabrik-Kalender zusammen mit
/// Kalendersystem und Jahresstartlogik. Nur Read.
/// </summary>
public class FactoryCalendarSettingsDto
{
    /// <summary>
    /// The six calendar slots line up with CapacityPercent through CapacityPercent6 on each day.
    /// </summary>
    public string? Calendar1 { get; set; }
    public string? Calendar2 { get; set; }
    public string? Calendar3 { get; set; }
    public string? Calendar4 { get; set; }
    public string? Calendar5 { get; set; }
    public string? Calendar6 { get; set; }
    /// <summary>
    /// Every setting is nullable, so callers must supply their own defaults when one is unset.
    /// </summary>
    public int? CalendarSystem { get; set; }
    public int? FirstWeekAnchorDay { get; set; }
    public int? FirstDayOfWeek { get; set; }
}
