/*
 * Holds a monthly production-efficiency series; each point pairs a month label with a nullable
 * efficiency value.
 */
namespace BeasBusiness.Models.Cockpit;

public class ProductionEfficiencyMonthlyDto
{
    public List<ProductionEfficiencyMonthPoint> Months { get; set; } = [];
}

public class ProductionEfficiencyMonthPoint
{
    public string Month { get; set; } = string.Empty;
    public decimal? Efficiency { get; set; }
}
