/*
 * Holds the analytics switches, the paths to exclude, an aggregation hour and a nested block of
 * sync settings. The sync block adds a run interval, collector and token endpoints, and client
 * credentials.
 */
namespace BeasBusiness.Models.Analytics;

public class AnalyticsSettings
{
    public bool Enabled { get; set; }
    public bool TrackApiCalls { get; set; }
    public bool TrackPageViews { get; set; }
    public List<string> ExcludePaths { get; set; } = [];
    public int DailyAggregationHour { get; set; }
    public AnalyticsSyncSettings Sync { get; set; } = new();
}

public class AnalyticsSyncSettings
{
    public bool Enabled { get; set; }
    /// <summary>
    /// Defaults to 6 when the configuration gives no value.
    /// </summary>
    public int IntervalHours { get; set; } = 6;
    public string CollectorUrl { get; set; } = string.Empty;
    public string TokenUrl { get; set; } = string.Empty;
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;

    /// <summary>
    /// True only when all four strings hold non-whitespace text; for example, a blank ClientSecret
    /// gives false. Enabled is not consulted, so a caller checks both.
    /// </summary>
    public bool IsConfigured() =>
        !string.IsNullOrWhiteSpace(CollectorUrl) &&
        !string.IsNullOrWhiteSpace(TokenUrl) &&
        !string.IsNullOrWhiteSpace(ClientId) &&
        !string.IsNullOrWhiteSpace(ClientSecret);
}
