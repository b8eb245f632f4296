/*
 * Carries whole-number counts for a production status summary, plus a nullable maximum delay in
 * days.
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
