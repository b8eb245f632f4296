namespace BeasBusiness.Models.Cockpit
{
    public class CockpitKpisDto
    {
        /// <summary>
        /// Both KPI groups are created up front, so a period with nothing computed still carries an
        /// object whose values are null.
        /// </summary>
        public KpiPeriodValues ScheduleAdherence { get; set; } = new KpiPeriodValues();
        public KpiPeriodValues ProductionEfficiency { get; set; } = new KpiPeriodValues();
    }

    public class KpiPeriodValues
    {
        // Nullable: no confirmed WOs / no planned minutes in that period -> rate can't be computed
        public decimal? Last30Days { get; set; }
        public decimal? Ytd { get; set; }
        public decimal? Last7Days { get; set; }
    }

    public class ProductionEfficiencyMonthlyDto
    {
        public List<ProductionEfficiencyMonthPoint> Months { get; set; } = new();
    }

    public class ProductionEfficiencyMonthPoint
    {
        /// <summary>
        /// Zero-padded "yyyy-MM" keys sort chronologically as plain strings.
        /// </summary>
        public string Month { get; set; } = string.Empty; // "yyyy-MM"
        public decimal? Efficiency { get; set; }         // Produktivitätsgrad in % for the month
    }
    public class ThroughputWeeklyDto
    {
        public List<ThroughputWeekPoint> Weeks { get; set; } = new();
    }

    public class ThroughputWeekPoint
    {
        public string Week { get; set; } = string.Empty; // "2026-20" (ISO year-week)
        /// <summary>
        /// Not nullable: a week with no output reports 0 rather than null.
        /// </summary>
        public decimal Units { get; set; }               // sum of FruitAtWorkOrderOperation.QuantityMade for the week
    }
}
