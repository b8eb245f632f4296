/*
 * Declares error log storage: recording, KPIs, a time series over a number of days, recent and
 * single lookups, purge by retention days, and a sync handoff. None of its methods takes a
 * cancellation token.
 */
using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.ErrorLog;

namespace BeasBusiness.Services.Repositories.Views;

public interface IErrorLogRepository
{
    Task RecordErrorAsync(ErrorLogDto error);
    Task<ErrorLogKpiDto> GetErrorKpisAsync();
    Task<List<AnalyticsChartPointDto>> GetErrorsOverTimeAsync(int days);
    Task<List<ErrorLogDto>> GetRecentErrorsAsync(int limit = 200);
    Task<ErrorLogDto?> GetErrorByIdAsync(int id);
    Task<int> PurgeOldErrorsAsync(int retentionDays);
    Task<List<ErrorLogDto>> GetUnsyncedErrorsAsync(int limit);
    Task MarkErrorsSyncedAsync(IReadOnlyCollection<int> errorIds);
}
