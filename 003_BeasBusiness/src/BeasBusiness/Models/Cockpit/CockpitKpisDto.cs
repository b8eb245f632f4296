/*
 * Carries the cockpit KPI figures: schedule adherence and production efficiency, each as nullable
 * values for the last 30 days, year to date and the last 7 days.
 */
namespace BeasBusiness.Models.Cockpit;

public class CockpitKpisDto
{
    public KpiPeriodValues ScheduleAdherence { get; set; } = new KpiPeriodValues();
    public KpiPeriodValues ProductionEfficiency { get; set; } = new KpiPeriodValues();
}

public class KpiPeriodValues
{
    public decimal? Last30Days { get; set; }
    public decimal? Ytd { get; set; }
    public decimal? Last7Days { get; set; }
}
