/*
 * Plain data shapes for analytics read-outs: a dated count for chart series, per-page view totals
 * with average duration in seconds, per-user page-view and API-call totals, and a count per CRUD
 * operation.
 */
namespace BeasBusiness.Models.Analytics;

public class AnalyticsChartPointDto
{
    public DateTime Date { get; set; }
    public int Count { get; set; }
}

public class TopPageDto
{
    public string PagePath { get; set; } = string.Empty;
    public int ViewCount { get; set; }
    public double AvgDurationSeconds { get; set; }
}

public class TopUserDto
{
    public string UserCode { get; set; } = string.Empty;
    public int PageViews { get; set; }
    public int ApiCalls { get; set; }
    /// <summary>
    /// Nullable, so a user row can carry no last-activity time at all.
    /// </summary>
    public DateTime? LastActive { get; set; }
}

public class CrudBreakdownDto
{
    public int Count { get; set; }
    public string Operation { get; set; } = string.Empty;
}
