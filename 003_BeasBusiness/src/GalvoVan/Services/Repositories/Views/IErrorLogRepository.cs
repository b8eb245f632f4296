using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.ErrorLog;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Application error log with KPIs and retention.
/// </summary>
public interface IErrorLogRepository
{
    /// <summary>
    /// Appends one error row.
    /// </summary>
    Task RecordErrorAsync(ErrorLogDto error);
    Task<ErrorLogKpiDto> GetErrorKpisAsync();
    /// <summary>
    /// Per-day error counts over the last given number of days.
    /// </summary>
    Task<List<AnalyticsChartPointDto>> GetErrorsOverTimeAsync(int days);
    /// <summary>
    /// The latest errors, 200 by default.
    /// </summary>
    Task<List<ErrorLogDto>> GetRecentErrorsAsync(int limit = 200);
    /// <summary>
    /// Null when no row has the given id.
    /// </summary>
    Task<ErrorLogDto?> GetErrorByIdAsync(int id);

    /// <summary>
    /// Deletes ErrorLog rows older than <paramref name="retentionDays"/> calendar days.
    /// Returns the number of rows removed. Single bulk DELETE — cheap even on a busy
    /// table; the WHERE clause uses the existing CreatedAt index. Anything retaining
    /// rows forever was costing ~1.8 ms per query (table grew to thousands of rows
    /// and the planner couldn't fold them all into the visibleVersions filter).
    /// </summary>
    Task<int> PurgeOldErrorsAsync(int retentionDays);
}
