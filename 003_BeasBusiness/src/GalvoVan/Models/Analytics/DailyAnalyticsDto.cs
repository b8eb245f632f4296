/*
 * Carries one day's analytics rollup with the same fields as DailyAnalyticsDB, except that Synced
 * is a bool instead of a one-character string.
 */
namespace BeasBusiness.Models.Analytics;

public class DailyAnalyticsDto
{
    public int Id { get; set; }
    public DateTime Date { get; set; }
    public int UniqueUsers { get; set; }
    public int TotalLogins { get; set; }
    public int TotalPageViews { get; set; }
    public int TotalApiCalls { get; set; }
    public int TotalCreates { get; set; }
    public int TotalUpdates { get; set; }
    public int TotalDeletes { get; set; }
    public decimal AvgSessionDurationMinutes { get; set; }
    public bool Synced { get; set; }
}
