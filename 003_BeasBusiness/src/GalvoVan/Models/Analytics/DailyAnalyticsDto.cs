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
    /// <summary>
    /// Exposed as a bool while the table stores a one-character text flag, so a mapping must
    /// convert between the two.
    /// </summary>
    public bool Synced { get; set; }
}

public sealed record DailyUsageBreakdown(
    DateTime Date,
    IReadOnlyList<PageViewCount> PageViews,
    IReadOnlyList<ApiCallCount> ApiCalls)
{
    /// <summary>
    /// Gives a day with no recorded activity empty lists rather than null ones, so callers can
    /// enumerate without checks.
    /// </summary>
    public static DailyUsageBreakdown Empty(DateTime date) =>
        new(date, Array.Empty<PageViewCount>(), Array.Empty<ApiCallCount>());
}

/// <summary>
/// One grouped count per route and path pair for a day.
/// </summary>
public sealed record PageViewCount(string Route, string PagePath, int Count);

public sealed record ApiCallCount(string EntityName, string Operation, string Source, string UserAgent, int Count);
