/*
 * Stores, reads, summarizes and purges error log rows through one EF Core context passed to the
 * constructor. RecordErrorAsync writes each row with Synced set to "N"; GetUnsyncedErrorsAsync
 * returns rows not marked "Y" in Id order, and MarkErrorsSyncedAsync sets the given ids to "Y", so
 * a sync pass reads a batch and then marks it. The KPI, time-series, recent and by-id reads use
 * no-tracking queries and map rows to DTOs through ErrorLogMapper. PurgeOldErrorsAsync deletes
 * rows by age in the database without loading them.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.ErrorLog;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.ErrorLog;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.ErrorLogs;

public class ErrorLogService : IErrorLogRepository
{
    private readonly BeasDbContext beasContext;

    public ErrorLogService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task RecordErrorAsync(ErrorLogDto error)
    {
        // Method, UserCode and IpAddress are only null-coalesced, while the other text fields are
        // cut to fixed lengths; a 2500-character message, for example, is stored as its first 2000
        // characters. A null Severity becomes "Error". CreatedAt is local time, the same clock the
        // KPI windows and the purge cutoff use.
        var entity = new ErrorLogDB
        {
            Severity      = error.Severity ?? "Error",
            ExceptionType = Truncate(error.ExceptionType,    200),
            Message       = Truncate(error.Message,          2000),
            StackTrace    = Truncate(error.StackTrace,       4000),
            Method        = error.Method ?? "",
            Path          = Truncate(error.Path,              500),
            StatusCode    = error.StatusCode,
            UserCode      = error.UserCode ?? "",
            IpAddress     = error.IpAddress ?? "",
            UserAgent     = Truncate(error.UserAgent,         500),
            ErrorCode     = Truncate(error.ErrorCode,         100),
            Version       = Truncate(error.Version,           50),
            Synced        = "N",
            CreatedAt     = DateTime.Now
        };

        beasContext.ErrorLogs.Add(entity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// A null value becomes an empty string, so truncated fields are never stored as null. Text at
    /// or under maxLength is returned unchanged.
    /// </summary>
    private static string Truncate(string? value, int maxLength)
    {
        var text = value ?? "";
        if (text.Length <= maxLength)
            return text;

        return text.Substring(0, maxLength);
    }

    public async Task<List<ErrorLogDto>> GetUnsyncedErrorsAsync(int limit)
    {
        // Rows whose Synced is null count as unsynced along with "N". Ordering by Id keeps batches
        // in insertion order, and Take caps each batch at limit rows.
        var rows = await beasContext.ErrorLogs
            .AsNoTracking()
            .Where(e => e.Synced == null || e.Synced != "Y")
            .OrderBy(e => e.Id)
            .Take(limit)
            .ToListAsync();

        // Compile turns the mapper expression into a delegate on every call before it is applied
        // to the loaded rows.
        return rows.Select(ErrorLogMapper.FromDbToDto.Compile()).ToList();
    }

    public async Task MarkErrorsSyncedAsync(IReadOnlyCollection<int> errorIds)
    {
        // An empty id set returns before any query or save.
        if (errorIds.Count == 0)
            return;

        // Ids that match no row are ignored, because only the loaded rows are updated.
        var ids  = errorIds.ToList();
        var rows = await beasContext.ErrorLogs
            .Where(e => ids.Contains(e.Id))
            .ToListAsync();

        // These rows are tracked, since the query has no AsNoTracking, so the single
        // SaveChangesAsync below writes every Synced change.
        foreach (var row in rows)
            row.Synced = "Y";

        await beasContext.SaveChangesAsync();
    }

    // ---------------------------------------------------------------
    // KPIs
    // ---------------------------------------------------------------

    /// <summary>Returns aggregated error metrics.</summary>
    public async Task<ErrorLogKpiDto> GetErrorKpisAsync()
    {
        // All windows share one "now"; at 12:00, for example, the 24h window starts at 12:00 the
        // previous day. Only "Error" and "Warning" severities are counted, each window by its own
        // query.
        var now    = DateTime.Now;
        var start24h = now.AddHours(-24);
        var start7d  = now.AddDays(-7);
        var start30d = now.AddDays(-30);

        var errors24h = await beasContext.ErrorLogs
            .AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start24h && e.Severity == "Error");

        var errors7d = await beasContext.ErrorLogs
            .AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start7d && e.Severity == "Error");

        var errors30d = await beasContext.ErrorLogs
            .AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start30d && e.Severity == "Error");

        var warnings24h = await beasContext.ErrorLogs
            .AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start24h && e.Severity == "Warning");

        var warnings7d = await beasContext.ErrorLogs
            .AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start7d && e.Severity == "Warning");

        var warnings30d = await beasContext.ErrorLogs
            .AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start30d && e.Severity == "Warning");

        // Counts exception types over the last 7 days and skips null or empty ones. With no
        // matching rows, FirstOrDefaultAsync gives null, which becomes "".
        var topException = await beasContext.ErrorLogs
            .AsNoTracking()
            .Where(e => e.CreatedAt >= start7d && e.ExceptionType != null && e.ExceptionType != "")
            .GroupBy(e => e.ExceptionType)
            .OrderByDescending(g => g.Count())
            .Select(g => g.Key ?? "")
            .FirstOrDefaultAsync() ?? "";

        var topPath = await beasContext.ErrorLogs
            .AsNoTracking()
            .Where(e => e.CreatedAt >= start7d && e.Path != null && e.Path != "")
            .GroupBy(e => e.Path)
            .OrderByDescending(g => g.Count())
            .Select(g => g.Key ?? "")
            .FirstOrDefaultAsync() ?? "";

        // Looks at every row regardless of severity or age. CreatedAt is nullable, so an empty
        // table gives null and LastErrorAt becomes "".
        var lastError = await beasContext.ErrorLogs
            .AsNoTracking()
            .OrderByDescending(e => e.CreatedAt)
            .Select(e => e.CreatedAt)
            .FirstOrDefaultAsync();

        // Uses the same 7-day grouping as the exception and path queries, this time by UserCode.
        var topUser = await beasContext.ErrorLogs
            .AsNoTracking()
            .Where(e => e.CreatedAt >= start7d && e.UserCode != null && e.UserCode != "")
            .GroupBy(e => e.UserCode)
            .OrderByDescending(g => g.Count())
            .Select(g => g.Key ?? "")
            .FirstOrDefaultAsync() ?? "";

        return new ErrorLogKpiDto
        {
            Errors24h = errors24h,
            Errors7d = errors7d,
            Errors30d = errors30d,
            Warnings24h = warnings24h,
            Warnings7d = warnings7d,
            Warnings30d = warnings30d,
            TopExceptionType = topException,
            MostAffectedPath = topPath,
            LastErrorAt = lastError?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
            MostAffectedUser = topUser
        };
    }

    /// <summary>Returns a time series of error counts covering the last N days, one point per day.</summary>
    public async Task<List<AnalyticsChartPointDto>> GetErrorsOverTimeAsync(int days)
    {
        // startDate is midnight `days` days ago, and the loop runs with i <= days, so it returns
        // days + 1 points that include today; days = 7 gives 8 points.
        var startDate = DateTime.Today.AddDays(-days);

        // Only the dates are loaded and then grouped in memory. Rows with a null CreatedAt fail
        // the >= filter in SQL, so the ! dereference never meets them.
        var grouped = await beasContext.ErrorLogs
            .AsNoTracking()
            .Where(e => e.CreatedAt >= startDate)
            .Select(e => e.CreatedAt!.Value.Date)
            .ToListAsync();

        var countsByDay = grouped
            .GroupBy(d => d)
            .ToDictionary(g => g.Key, g => g.Count());

        var result = new List<AnalyticsChartPointDto>();
        for (var i = 0; i <= days; i++)
        {
            // Days without errors are filled with a count of 0 through TryGetValue, so the series
            // has no gaps.
            var day = startDate.AddDays(i);
            result.Add(new AnalyticsChartPointDto
            {
                Date  = day,
                Count = countsByDay.TryGetValue(day, out var c) ? c : 0
            });
        }

        return result;
    }

    /// <summary>Returns the most recent error log entries ordered newest-first.</summary>
    public async Task<List<ErrorLogDto>> GetRecentErrorsAsync(int limit = 200)
    {
        // Orders newest first and returns at most limit rows, 200 unless the caller passes another
        // value.
        var rows = await beasContext.ErrorLogs
            .AsNoTracking()
            .OrderByDescending(e => e.CreatedAt)
            .Take(limit)
            .ToListAsync();

        return rows.Select(ErrorLogMapper.FromDbToDto.Compile()).ToList();
    }

    /// <summary>Returns a single error log by its primary key, or null if not found.</summary>
    public async Task<ErrorLogDto?> GetErrorByIdAsync(int id)
    {
        var row = await beasContext.ErrorLogs
            .AsNoTracking()
            .FirstOrDefaultAsync(e => e.Id == id);

        return row is null ? null : ErrorLogMapper.FromDbToDto.Compile()(row);
    }

    /// <summary>Deletes all error log entries older than the specified number of days and returns the count of deleted rows.</summary>
    public async Task<int> PurgeOldErrorsAsync(int retentionDays)
    {
        // Retention is clamped to at least one day, so 0 or -5 both become 1 and rows from the
        // last 24 hours are kept. ExecuteDeleteAsync runs a single DELETE without loading rows and
        // returns the number of rows it affected. Rows with a null CreatedAt do not match the <
        // filter and are kept.
        var cutoffDate = DateTime.Now.AddDays(-Math.Max(retentionDays, 1));

        return await beasContext.ErrorLogs
            .Where(e => e.CreatedAt < cutoffDate)
            .ExecuteDeleteAsync();
    }
}
