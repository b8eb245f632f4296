/*
 * Records page views and API calls, singly or as a batch, serves dashboard reads over a window of
 * days with an optional version filter, and supports daily aggregation for transmission.
 * Aggregation runs per date; unsynced daily rows are fetched and then marked synced with a status
 * and an optional error message.
 */
using BeasBusiness.Models.Analytics;

namespace BeasBusiness.Services.Repositories.Views;

public interface IAnalyticsRepository
{
    // ── Write operations ──
    Task RecordPageViewAsync(PageViewDto pageView);
    Task RecordApiCallAsync(ApiCallDto apiCall);
    Task RecordApiCallsAsync(IReadOnlyCollection<ApiCallDto> apiCalls, CancellationToken cancellationToken = default);

    // ── Read operations (Dashboard) ──
    Task<AnalyticsKpiDto> GetKpisAsync(int days = 30, string? version = null);
    /// <summary>
    /// Unlike GetKpisAsync, where days defaults to 30, the chart and top-list methods require days
    /// to be passed.
    /// </summary>
    Task<List<AnalyticsChartPointDto>> GetPageViewsOverTimeAsync(int days, string? version = null);
    Task<List<AnalyticsChartPointDto>> GetApiCallsOverTimeAsync(int days, string? version = null);
    Task<List<TopPageDto>> GetTopPagesAsync(int days, int limit = 20, string? version = null);
    Task<List<TopEntityDto>> GetTopEntitiesAsync(int days, int limit = 20, string? version = null);
    Task<List<TopUserDto>> GetTopUsersAsync(int days, int limit = 20, string? version = null);
    Task<List<CrudBreakdownDto>> GetCrudBreakdownAsync(int days, string? version = null);
    Task<List<ApiCallDto>> GetRecentApiCallsAsync(int limit = 100, string? version = null);
    Task<List<PageViewDto>> GetRecentPageViewsAsync(int limit = 100, string? version = null);
    Task<List<string>> GetAvailableVersionsAsync();

    // ── Transmission operations ──
    Task AggregateDailyAsync(DateTime date);
    Task<DateTime?> GetLastAggregatedDayAsync();
    Task<List<DailyAnalyticsDto>> GetUnsyncedDailyAsync();
    Task<DailyUsageBreakdown> GetDailyUsageBreakdownAsync(DateTime date);
    /// <summary>
    /// Takes the sync time and the collection of days that were sent, so one call stamps a whole
    /// batch with one status.
    /// </summary>
    Task MarkSyncedAsync(DateTime syncedAt, IReadOnlyCollection<DateTime> syncedDays,
        string status, string? errorMessage);
}
