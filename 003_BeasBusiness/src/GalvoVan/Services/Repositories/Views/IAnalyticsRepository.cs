/*
 * Declares analytics storage and reporting. Page views and API calls are recorded one at a time,
 * then read back as KPIs, time series, top lists and recent rows, most of them filtered by an
 * optional version string. Daily aggregates are built per date and handed to a sync step.
 */
using BeasBusiness.Models.Analytics;

namespace BeasBusiness.Services.Repositories.Views;

public interface IAnalyticsRepository
{
    Task RecordPageViewAsync(PageViewDto pageView);
    Task RecordApiCallAsync(ApiCallDto apiCall);
    /// <summary>
    /// Only this call defaults its window to 30 days; every other windowed query takes days
    /// explicitly.
    /// </summary>
    Task<AnalyticsKpiDto> GetKpisAsync(int days = 30, string? version = null);
    Task<List<AnalyticsChartPointDto>> GetPageViewsOverTimeAsync(int days, string? version = null);
    Task<List<AnalyticsChartPointDto>> GetApiCallsOverTimeAsync(int days, string? version = null);
    Task<List<TopPageDto>> GetTopPagesAsync(int days, int limit = 20, string? version = null);
    Task<List<TopEntityDto>> GetTopEntitiesAsync(int days, int limit = 20, string? version = null);
    Task<List<TopUserDto>> GetTopUsersAsync(int days, int limit = 20, string? version = null);
    Task<List<CrudBreakdownDto>> GetCrudBreakdownAsync(int days, string? version = null);
    Task<List<ApiCallDto>> GetRecentApiCallsAsync(int limit = 100, string? version = null);
    Task<List<PageViewDto>> GetRecentPageViewsAsync(int limit = 100, string? version = null);
    Task<List<string>> GetAvailableVersionsAsync();
    
    // Aggregation methods (used by background service)
    Task AggregateDailyAsync(DateTime date);
    Task<List<DailyAnalyticsDto>> GetUnsyncedDailyAsync();
    /// <summary>
    /// Takes no row keys, only the sync time, a record count, a status and an optional error.
    /// </summary>
    Task MarkSyncedAsync(DateTime syncedAt, int recordsSynced, string status, string? errorMessage);
}
