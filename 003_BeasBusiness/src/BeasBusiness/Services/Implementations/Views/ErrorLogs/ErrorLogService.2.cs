/*
 * Stores application errors and reads them back for a monitoring view, all through the one
 * injected database context. RecordErrorAsync normalizes and inserts a single row; the KPI, chart,
 * list and lookup methods run read-only queries over the same ErrorLogs set; PurgeOldErrorsAsync
 * deletes rows by age. Rows are stamped with local server time from DateTime.Now, and every time
 * window here is measured against that same clock.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.ErrorLog;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.ErrorLog;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.ErrorLogs;

public class ErrorLogService(BeasDbContext beasContext) : IErrorLogRepository
{
    public async Task RecordErrorAsync(ErrorLogDto error)
    {
      
        // Each text field is turned from null into an empty string, then cut to a column limit
        // (message 2000, stack trace 4000, exception type 200, path and user agent 500), so a
        // 2500-character message keeps only its first 2000 characters.
        string message = error.Message ?? "";
        if (message.Length > 2000) message = message.Substring(0, 2000);

        string stackTrace = error.StackTrace ?? "";
        if (stackTrace.Length > 4000) stackTrace = stackTrace.Substring(0, 4000);

        string exceptionType = error.ExceptionType ?? "";
        if (exceptionType.Length > 200) exceptionType = exceptionType.Substring(0, 200);

        string path = error.Path ?? "";
        if (path.Length > 500) path = path.Substring(0, 500);

        string userAgent = error.UserAgent ?? "";
        if (userAgent.Length > 500) userAgent = userAgent.Substring(0, 500);

        // A missing severity becomes "Error", so the row counts toward the error KPIs. Method,
        // UserCode and IpAddress default to empty strings but are not shortened.
        var logEntity = new ErrorLogDB
        {
            Severity = error.Severity ?? "Error",
            ExceptionType = exceptionType,
            Message = message,
            StackTrace = stackTrace,
            Method = error.Method ?? "",
            Path = path,
            StatusCode = error.StatusCode,
            UserCode = error.UserCode ?? "",
            IpAddress = error.IpAddress ?? "",
            UserAgent = userAgent,
            CreatedAt = DateTime.Now
        };

        beasContext.ErrorLogs.Add(logEntity);
        // The insert is written at once; a database failure propagates to the caller through the
        // awaited task.
        await beasContext.SaveChangesAsync();
    }

    public async Task<ErrorLogKpiDto> GetErrorKpisAsync()
    {
        // The windows roll back from this moment rather than from midnight, and they overlap, so
        // the 30-day count includes the 7-day and 24-hour rows.
        var now = DateTime.Now;
        var start24h = now.AddHours(-24);
        var start7d = now.AddDays(-7);
        var start30d = now.AddDays(-30);

        // Only rows whose Severity is exactly "Error" or "Warning" are counted; any other severity
        // value is left out of all six counts, each of which is its own query.
        var errors24h = await beasContext.ErrorLogs.AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start24h && e.Severity == "Error");
        var errors7d = await beasContext.ErrorLogs.AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start7d && e.Severity == "Error");
        var errors30d = await beasContext.ErrorLogs.AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start30d && e.Severity == "Error");

        var warnings24h = await beasContext.ErrorLogs.AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start24h && e.Severity == "Warning");
        var warnings7d = await beasContext.ErrorLogs.AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start7d && e.Severity == "Warning");
        var warnings30d = await beasContext.ErrorLogs.AsNoTracking()
            .CountAsync(e => e.CreatedAt >= start30d && e.Severity == "Warning");

        // Gives the exception type seen most often in the last 7 days. A tie is settled by
        // whatever order the database returns, and no matching rows gives an empty string.
        var topException = await beasContext.ErrorLogs.AsNoTracking()
            .Where(e => e.CreatedAt >= start7d && !string.IsNullOrEmpty(e.ExceptionType))
            .GroupBy(e => e.ExceptionType)
            .OrderByDescending(g => g.Count())
            .Select(g => g.Key)
            .FirstOrDefaultAsync() ?? "";

        var topPath = await beasContext.ErrorLogs.AsNoTracking()
            .Where(e => e.CreatedAt >= start7d && !string.IsNullOrEmpty(e.Path))
            .GroupBy(e => e.Path)
            .OrderByDescending(g => g.Count())
            .Select(g => g.Key)
            .FirstOrDefaultAsync() ?? "";

        // Takes the newest timestamp across every row, whatever its severity or age. It is null on
        // an empty table, which becomes an empty LastErrorAt.
        var lastError = await beasContext.ErrorLogs.AsNoTracking()
            .OrderByDescending(e => e.CreatedAt)
            .Select(e => e.CreatedAt)
            .FirstOrDefaultAsync();

        var mostAffectedUser = await beasContext.ErrorLogs.AsNoTracking()
            .Where(e => e.CreatedAt >= start7d && !string.IsNullOrEmpty(e.UserCode))
            .GroupBy(e => e.UserCode)
            .OrderByDescending(g => g.Count())
            .Select(g => g.Key)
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
            MostAffectedUser = mostAffectedUser
        };
    }

    public async Task<List<AnalyticsChartPointDto>> GetErrorsOverTimeAsync(int days)
    {
        // Starts at midnight `days` days ago and builds days + 1 points, so days = 7 yields eight
        // dates ending today. A date with no rows gets a count of 0.
        var startDate = DateTime.Today.AddDays(-days);

        var dbErrors = await beasContext.ErrorLogs.AsNoTracking()
            .Where(e => e.CreatedAt >= startDate)
            .Select(e => e.CreatedAt!.Value.Date)
            .ToListAsync();

        // Dates are grouped in memory after only the day values have been loaded.
        var groupedErrors = dbErrors
            .GroupBy(d => d)
            .ToDictionary(g => g.Key, g => g.Count());

        var resultList = new List<AnalyticsChartPointDto>();
        for (int i = 0; i <= days; i++)
        {
            var targetDate = startDate.AddDays(i);
            resultList.Add(new AnalyticsChartPointDto
            {
                Date = targetDate,
                Count = groupedErrors.TryGetValue(targetDate, out var count) ? count : 0
            });
        }

        return resultList;
    }

    public async Task<List<ErrorLogDto>> GetRecentErrorsAsync(int limit = 200)
    {
        var logs = await beasContext.ErrorLogs.AsNoTracking()
            .OrderByDescending(e => e.CreatedAt)
            .Take(limit)
            .ToListAsync();

        // The mapping expression is compiled once per call and then reused for each row.
        var mapper = ErrorLogMapper.FromDbToDto.Compile();
        return logs.Select(mapper).ToList();
    }

    public async Task<ErrorLogDto?> GetErrorByIdAsync(int id)
    {
        var log = await beasContext.ErrorLogs.AsNoTracking()
            .FirstOrDefaultAsync(e => e.Id == id);

        return log != null ? ErrorLogMapper.FromDbToDto.Compile()(log) : null;
    }

    public async Task<int> PurgeOldErrorsAsync(int retentionDays)
    {
        var cutoffDate = DateTime.Now.AddDays(-retentionDays);
        // Deletes directly in the database without loading the entities, and returns the number of
        // rows removed.
        return await beasContext.ErrorLogs
            .Where(e => e.CreatedAt < cutoffDate)
            .ExecuteDeleteAsync();
    }
}
