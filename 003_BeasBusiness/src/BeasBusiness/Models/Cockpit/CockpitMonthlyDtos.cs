namespace BeasBusiness.Models.Cockpit;

// Written from their callers, the cockpit's monthly series (CockpitService).

/// <summary>
/// One month of an on-time rate series (late work orders, schedule adherence): the first day of
/// the month and the rate in percent.
/// </summary>
public class MonthlyOnTimeRateDto
{
    public DateTime MonthStart { get; set; }
    public decimal Percent { get; set; }
}

/// <summary>
/// One month of the material availability series: the first day of the month and the share of
/// requirements covered, in percent.
/// </summary>
public class MaterialAvailabilityMonthlyDto
{
    public DateTime MonthStart { get; set; }
    public decimal Percent { get; set; }
}

/// <summary>
/// One month of the rework load series: the first day of the month and the rework minutes.
/// </summary>
public class ReworkMonthlyDto
{
    public DateTime MonthStart { get; set; }
    public decimal RateMins { get; set; }
}
