/*
 * Holds work-order counts by cockpit status, plus the largest delay in days, which may be null.
 */
namespace BeasBusiness.Models.Cockpit;

public class ProductionStatusesDto
{
    public int Total { get; set; }
    public int New { get; set; }
    public int Delayed { get; set; }
    public int FinishedToday { get; set; }
    public int ToStart { get; set; }
    public int MaterialRequirements { get; set; }
    public int? MaxDelayDays { get; set; }
}
