/*
 * Holds a weekly throughput series; each point pairs a week label with the units for that week.
 */
namespace BeasBusiness.Models.Cockpit;

public class ThroughputWeeklyDto
{
    public List<ThroughputWeekPoint> Weeks { get; set; } = [];
}

public class ThroughputWeekPoint
{
    public string Week { get; set; } = string.Empty;
    public decimal Units { get; set; }
}
