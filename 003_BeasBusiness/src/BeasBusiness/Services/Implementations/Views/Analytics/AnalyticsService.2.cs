/*
 * Records page views and API calls into analytics tables, and answers dashboard queries over a
 * trailing window of days that can be narrowed to one exact version string. Page-view writes pass
 * through a semaphore shared by the whole process and are merged by visit id. Reports mostly group
 * in the database; the two daily time series are grouped in memory and padded by FillDateRange,
 * and the top-users report merges two grouped lists in memory. AggregateDailyAsync rolls one
 * calendar day into a daily row flagged "N". GetUnsyncedDailyAsync reads those rows, and
 * MarkSyncedAsync logs each sync attempt and flags the rows "Y" after a "Success".
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Analytics;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Analytics;

public class AnalyticsService : IAnalyticsRepository
{
    private readonly BeasDbContext beasContext;

    public AnalyticsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    // Serializes page view writes so concurrent requests for the same visit don't create duplicates
    private static readonly SemaphoreSlim pageViewWriteLock = new(1, 1);

    /// <summary>
    /// The lock field is static, so it serializes page-view writes across every instance of this
    /// service in the process, though not across processes. Inside the lock, a non-empty VisitId
    /// first looks for a stored row with that id. If one is found, it is updated and the method
    /// returns without inserting; otherwise a new row is added.
    /// </summary>
    public async Task RecordPageViewAsync(PageViewDto pageView)
    {
        await pageViewWriteLock.WaitAsync();
        // The finally block releases the semaphore even when a query or SaveChangesAsync throws;
        // without it, one failed write would leave the count at zero and block every later page
        // view.
        try
        {
            if (!string.IsNullOrEmpty(pageView.VisitId))
            {
                var existing = await beasContext.AnalyticsPageViews
                    .FirstOrDefaultAsync(p => p.VisitId == pageView.VisitId);

                if (existing != null)
                {
                    // Duration only grows for a visit. For example, a stored 12 becomes 30 when 30
                    // arrives, but stays 12 when 5 arrives.
                    if (pageView.Duration > existing.Duration)
                        existing.Duration = pageView.Duration;

                    // The title is replaced on every merge; a null or empty incoming title becomes
                    // "" through Truncate.
                    existing.PageTitle = Truncate(pageView.PageTitle, 200);
                    await beasContext.SaveChangesAsync();
                    return;
                }
            }

            // This insert path is also taken when VisitId is null or empty, so such views never
            // merge. CreatedAt uses local server time, the same clock as the DateTime.Today
            // windows in the queries below.
            beasContext.AnalyticsPageViews.Add(new PageViewDB
            {
                UserCode = Truncate(pageView.UserCode, 50),
                PagePath = Truncate(pageView.PagePath, 500),
                PageTitle = Truncate(pageView.PageTitle, 200),
                Duration = pageView.Duration,
                Version = Truncate(pageView.Version, 50),
                VisitId = Truncate(pageView.VisitId, 50),
                CreatedAt = DateTime.Now
            });
            await beasContext.SaveChangesAsync();
        }
        finally
        {
            pageViewWriteLock.Release();
        }
    }

    /// <summary>
    /// Null and empty input both become "", never null; longer input keeps its first max
    /// characters. For example, a 205-character title with max 200 keeps characters 0 to 199.
    /// </summary>
    private static string Truncate(string? value, int max)
    {
        if (string.IsNullOrEmpty(value)) return "";
        return value.Length <= max ? value : value[..max];
    }

    /// <summary>
    /// Unlike page views, API calls are not locked or merged, so every call inserts a row. Source
    /// falls back to "BeasWeb" only when it is null; an empty Source stays "".
    /// </summary>
    public async Task RecordApiCallAsync(ApiCallDto apiCall)
    {
        beasContext.AnalyticsApiCalls.Add(new ApiCallDB
        {
            UserCode = Truncate(apiCall.UserCode, 50),
            Method = Truncate(apiCall.Method, 10),
            Path = Truncate(apiCall.Path, 500),
            StatusCode = apiCall.StatusCode,
            Duration = apiCall.Duration,
            EntityName = Truncate(apiCall.EntityName, 100),
            Operation = Truncate(apiCall.Operation, 20),
            EntityKey = Truncate(apiCall.EntityKey, 200),
            Source = Truncate(apiCall.Source ?? "BeasWeb", 20),
            IpAddress = Truncate(apiCall.IpAddress, 45),
            UserAgent = Truncate(apiCall.UserAgent, 500),
            Version = Truncate(apiCall.Version, 50),
            CreatedAt = DateTime.Now
        });
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// startDate is today's midnight minus days, so days = 30 covers the 30 previous whole days
    /// plus today so far. A null version applies no filter; otherwise versions must match exactly.
    /// The queries run one after another on the same context.
    /// </summary>
    public async Task<AnalyticsKpiDto> GetKpisAsync(int days = 30, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-days);

        var totalPageViews = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .CountAsync(p => p.CreatedAt >= startDate && (version == null || p.Version == version));

        var totalApiCalls = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .CountAsync(a => a.CreatedAt >= startDate && (version == null || a.Version == version));

        var uniqueUsers = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= startDate && p.UserCode != null && (version == null || p.Version == version))
            .Select(p => p.UserCode)
            .Distinct()
            .CountAsync();

        // CRUD breakdown
        var crudGroups = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= startDate && a.Operation != null && a.Operation != "Read" && (version == null || a.Version == version))
            .GroupBy(a => a.Operation)
            .Select(g => new { Operation = g.Key, Count = g.Count() })
            .ToListAsync();

        // Read calls are already excluded by the query. An operation with no rows has no group, so
        // `?. ?? 0` yields 0 for it.
        var totalCreates = crudGroups.FirstOrDefault(c => c.Operation == "Create")?.Count ?? 0;
        var totalUpdates = crudGroups.FirstOrDefault(c => c.Operation == "Update")?.Count ?? 0;
        var totalDeletes = crudGroups.FirstOrDefault(c => c.Operation == "Delete")?.Count ?? 0;

        // Login count (POST to auth/login)
        var totalLogins = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .CountAsync(a => a.CreatedAt >= startDate
                          && a.Path != null
                          && a.Path.Contains("auth/login")
                          && a.Method == "POST"
                          && (version == null || a.Version == version));

        // Avg session duration from page view durations grouped by user + day
        var sessionDurations = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= startDate && p.Duration > 0 && (version == null || p.Version == version))
            .GroupBy(p => new { p.UserCode, Date = p.CreatedAt!.Value.Date })
            .Select(g => (double)g.Sum(p => p.Duration) / 60.0) // seconds → minutes
            .ToListAsync();

        // A session here is one user's summed durations on one calendar day, in minutes; rows with
        // a duration of zero or less were filtered out. For example, user A with 60 s and 120 s is
        // 3 min and user B with 300 s is 5 min, so the average is 4. The count check avoids
        // Average, which throws on an empty list.
        var avgSessionDurationMinutes = sessionDurations.Count > 0
            ? sessionDurations.Average()
            : 0.0;

        return new AnalyticsKpiDto
        {
            TotalPageViews = totalPageViews,
            TotalApiCalls = totalApiCalls,
            UniqueUsers = uniqueUsers,
            TotalCreates = totalCreates,
            TotalUpdates = totalUpdates,
            TotalDeletes = totalDeletes,
            TotalLogins = totalLogins,
            AvgSessionDurationMinutes = avgSessionDurationMinutes
        };
    }

    /// <summary>
    /// Only the dates are fetched, and grouping by day happens in memory. FillDateRange then adds
    /// zero points for days with no views.
    /// </summary>
    public async Task<List<AnalyticsChartPointDto>> GetPageViewsOverTimeAsync(int days, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-days);

        var grouped = (await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= startDate && (version == null || p.Version == version))
            .Select(p => p.CreatedAt!.Value.Date)
            .ToListAsync())
            .GroupBy(d => d)
            .ToDictionary(g => g.Key, g => g.Count());

        return FillDateRange(startDate, days, grouped);
    }

    public async Task<List<AnalyticsChartPointDto>> GetApiCallsOverTimeAsync(int days, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-days);

        var grouped = (await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= startDate && (version == null || a.Version == version))
            .Select(a => a.CreatedAt!.Value.Date)
            .ToListAsync())
            .GroupBy(d => d)
            .ToDictionary(g => g.Key, g => g.Count());

        return FillDateRange(startDate, days, grouped);
    }

    /// <summary>
    /// The result has days + 1 points, from startDate up to and including today. For example, days
    /// = 7 with today on the 10th gives the 3rd through the 10th, which is 8 points. The lookup
    /// works because the keys and the generated dates are both midnight values.
    /// </summary>
    private static List<AnalyticsChartPointDto> FillDateRange(DateTime startDate, int days, Dictionary<DateTime, int> grouped)
    {
        var points = new List<AnalyticsChartPointDto>();
        for (int i = 0; i <= days; i++)
        {
            var date = startDate.AddDays(i);
            points.Add(new AnalyticsChartPointDto
            {
                Date = date,
                Count = grouped.TryGetValue(date, out var count) ? count : 0
            });
        }
        return points;
    }

    /// <summary>
    /// Views are grouped by path, ordered by count and cut to limit. AvgDurationSeconds averages
    /// every row, including zero durations, unlike the session averages.
    /// </summary>
    public async Task<List<TopPageDto>> GetTopPagesAsync(int days, int limit = 20, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-days);

        return await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= startDate && (version == null || p.Version == version))
            .GroupBy(p => p.PagePath)
            .Select(g => new TopPageDto
            {
                PagePath = g.Key ?? "",
                ViewCount = g.Count(),
                AvgDurationSeconds = g.Average(p => p.Duration)
            })
            .OrderByDescending(t => t.ViewCount)
            .Take(limit)
            .ToListAsync();
    }

    /// <summary>
    /// Rows with a null or empty entity name are skipped. TotalOperations counts every operation
    /// value, so the four named counts can add up to less than it. The anonymous projection is
    /// mapped to TopEntityDto in memory after the query runs.
    /// </summary>
    public async Task<List<TopEntityDto>> GetTopEntitiesAsync(int days, int limit = 20, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-days);

        var grouped = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= startDate && a.EntityName != null && a.EntityName != "" && (version == null || a.Version == version))
            .GroupBy(a => a.EntityName)
            .Select(g => new
            {
                EntityName = g.Key ?? "",
                TotalOperations = g.Count(),
                Creates = g.Count(a => a.Operation == "Create"),
                Reads = g.Count(a => a.Operation == "Read"),
                Updates = g.Count(a => a.Operation == "Update"),
                Deletes = g.Count(a => a.Operation == "Delete")
            })
            .OrderByDescending(t => t.TotalOperations)
            .Take(limit)
            .ToListAsync();

        return grouped.Select(d => new TopEntityDto
        {
            EntityName = d.EntityName,
            TotalOperations = d.TotalOperations,
            Creates = d.Creates,
            Reads = d.Reads,
            Updates = d.Updates,
            Deletes = d.Deletes
        }).ToList();
    }

    /// <summary>
    /// Two grouped queries give page views per user, and API calls per user with their latest API
    /// timestamp. The user codes from both lists are unioned, and each user's numbers are found by
    /// scanning both lists. LastActive comes only from API calls, so a user with only page views
    /// gets null. Users are ranked by API calls plus page views, in memory.
    /// </summary>
    public async Task<List<TopUserDto>> GetTopUsersAsync(int days, int limit = 20, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-days);

        var pageViews = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= startDate && p.UserCode != null && p.UserCode != "" && (version == null || p.Version == version))
            .GroupBy(p => p.UserCode)
            .Select(g => new { UserCode = g.Key, PageViews = g.Count() })
            .ToListAsync();

        var apiCalls = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= startDate && a.UserCode != null && a.UserCode != "" && (version == null || a.Version == version))
            .GroupBy(a => a.UserCode)
            .Select(g => new { UserCode = g.Key, ApiCalls = g.Count(), LastActive = g.Max(a => a.CreatedAt) })
            .ToListAsync();

        return pageViews
            .Select(p => p.UserCode)
            .Union(apiCalls.Select(a => a.UserCode))
            .Distinct()
            .Select(user => new TopUserDto
            {
                UserCode = user,
                PageViews = pageViews.FirstOrDefault(p => p.UserCode == user)?.PageViews ?? 0,
                ApiCalls = apiCalls.FirstOrDefault(a => a.UserCode == user)?.ApiCalls ?? 0,
                LastActive = apiCalls.FirstOrDefault(a => a.UserCode == user)?.LastActive
            })
            .OrderByDescending(u => u.ApiCalls + u.PageViews)
            .Take(limit)
            .ToList();
    }

    /// <summary>
    /// Unlike the KPI breakdown, this includes Read and any other non-empty operation value.
    /// Operations with no rows are simply absent, not reported as zero.
    /// </summary>
    public async Task<List<CrudBreakdownDto>> GetCrudBreakdownAsync(int days, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-days);

        return await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= startDate && a.Operation != null && a.Operation != "" && (version == null || a.Version == version))
            .GroupBy(a => a.Operation)
            .Select(g => new CrudBreakdownDto
            {
                Operation = g.Key ?? "",
                Count = g.Count()
            })
            .OrderByDescending(c => c.Count)
            .ToListAsync();
    }

    /// <summary>
    /// This ignores any day window: it returns the newest limit rows by CreatedAt. The mapper
    /// expression is compiled again on each call.
    /// </summary>
    public async Task<List<ApiCallDto>> GetRecentApiCallsAsync(int limit = 100, string? version = null)
    {
        var recentApiCalls = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => version == null || a.Version == version)
            .OrderByDescending(a => a.CreatedAt)
            .Take(limit)
            .ToListAsync();

        var apiCallMapperFunc = ApiCallMapper.FromDbToDto.Compile();

        return recentApiCalls.Select(apiCallMapperFunc).ToList();
    }

    /// <summary>
    /// Mirrors GetRecentApiCallsAsync for page views: the newest limit rows, with the mapper
    /// compiled on each call.
    /// </summary>
    public async Task<List<PageViewDto>> GetRecentPageViewsAsync(int limit = 100, string? version = null)
    {
        var recentPageViews = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => version == null || p.Version == version)
            .OrderByDescending(p => p.CreatedAt)
            .Take(limit)
            .ToListAsync();

        var pageViewMapperFunc = PageViewMapper.FromDbToDto.Compile();

        return recentPageViews.Select(pageViewMapperFunc).ToList();
    }

    /// <summary>
    /// Distinct versions are read from both tables, then trimmed, emptied values dropped,
    /// deduplicated across tables and sorted descending as strings. Because the sort compares text,
    /// "1.9" comes before "1.10".
    /// </summary>
    public async Task<List<string>> GetAvailableVersionsAsync()
    {
        var apiVersions = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.Version != null && a.Version != "")
            .Select(a => a.Version!)
            .Distinct()
            .ToListAsync();

        var pageViewVersions = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.Version != null && p.Version != "")
            .Select(p => p.Version!)
            .Distinct()
            .ToListAsync();

        return apiVersions
            .Concat(pageViewVersions)
            .Select(v => v.Trim())
            .Where(v => v.Length > 0)
            .Distinct()
            .OrderByDescending(v => v)
            .ToList();
    }

    // ⚡ ANALYTICS SERVICE - Daily aggregation and sync
    public async Task AggregateDailyAsync(DateTime date)
    {
        // The day runs from midnight up to, but not including, the next midnight. Every figure is
        // recounted from the raw rows, so running again for the same date overwrites the row
        // instead of adding to it. No version filter applies here.
        var dayStart = date.Date;
        var dayEnd = dayStart.AddDays(1);

        // This row is loaded with tracking, so the assignments made below are saved by
        // SaveChangesAsync.
        var existing = await beasContext.AnalyticsDaily
            .FirstOrDefaultAsync(d => d.Date == dayStart);

        var uniqueUsers = await beasContext.AnalyticsPageViews.AsNoTracking()
            .Where(p => p.CreatedAt >= dayStart && p.CreatedAt < dayEnd && p.UserCode != null)
            .Select(p => p.UserCode)
            .Distinct()
            .CountAsync();

        // Unlike GetKpisAsync, only POSTs to auth/login with a 2xx status count as logins here.
        var totalLogins = await beasContext.AnalyticsApiCalls.AsNoTracking()
            .CountAsync(a => a.CreatedAt >= dayStart && a.CreatedAt < dayEnd
                          && a.Path != null
                          && a.Path.Contains("auth/login")
                          && a.Method == "POST"
                          && a.StatusCode >= 200 && a.StatusCode < 300);

        var totalPageViews = await beasContext.AnalyticsPageViews.AsNoTracking()
            .CountAsync(p => p.CreatedAt >= dayStart && p.CreatedAt < dayEnd);

        var totalApiCalls = await beasContext.AnalyticsApiCalls.AsNoTracking()
            .CountAsync(a => a.CreatedAt >= dayStart && a.CreatedAt < dayEnd);

        var totalCreates = await beasContext.AnalyticsApiCalls.AsNoTracking()
            .CountAsync(a => a.CreatedAt >= dayStart && a.CreatedAt < dayEnd && a.Operation == "Create");

        var totalUpdates = await beasContext.AnalyticsApiCalls.AsNoTracking()
            .CountAsync(a => a.CreatedAt >= dayStart && a.CreatedAt < dayEnd && a.Operation == "Update");

        var totalDeletes = await beasContext.AnalyticsApiCalls.AsNoTracking()
            .CountAsync(a => a.CreatedAt >= dayStart && a.CreatedAt < dayEnd && a.Operation == "Delete");

        // The date is fixed, so sessions are grouped by user alone and kept as decimal minutes.
        // For example, 90 s plus 30 s for one user is 2 min.
        var sessionDurations = await beasContext.AnalyticsPageViews.AsNoTracking()
            .Where(p => p.CreatedAt >= dayStart && p.CreatedAt < dayEnd && p.Duration > 0)
            .GroupBy(p => p.UserCode)
            .Select(g => (decimal)g.Sum(p => p.Duration) / 60m)
            .ToListAsync();

        var avgDuration = sessionDurations.Count > 0
            ? sessionDurations.Average()
            : 0m;

        // Updating an existing row leaves its Synced flag as it was; only a newly created row
        // starts as "N".
        if (existing != null)
        {
            existing.UniqueUsers = uniqueUsers;
            existing.TotalLogins = totalLogins;
            existing.TotalPageViews = totalPageViews;
            existing.TotalApiCalls = totalApiCalls;
            existing.TotalCreates = totalCreates;
            existing.TotalUpdates = totalUpdates;
            existing.TotalDeletes = totalDeletes;
            existing.AvgSessionDurationMinutes = avgDuration;
        }
        else
        {
            beasContext.AnalyticsDaily.Add(new DailyAnalyticsDB
            {
                Date = dayStart,
                UniqueUsers = uniqueUsers,
                TotalLogins = totalLogins,
                TotalPageViews = totalPageViews,
                TotalApiCalls = totalApiCalls,
                TotalCreates = totalCreates,
                TotalUpdates = totalUpdates,
                TotalDeletes = totalDeletes,
                AvgSessionDurationMinutes = avgDuration,
                Synced = "N"
            });
        }

        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Rows flagged "N" or with a null flag count as unsynced, returned oldest date first.
    /// </summary>
    public async Task<List<DailyAnalyticsDto>> GetUnsyncedDailyAsync()
    {
        var unsynced = await beasContext.AnalyticsDaily
            .AsNoTracking()
            .Where(d => d.Synced == "N" || d.Synced == null)
            .OrderBy(d => d.Date)
            .ToListAsync();

        var mapperFunc = DailyAnalyticsMapper.FromDbToDto.Compile();
        return unsynced.Select(mapperFunc).ToList();
    }

    /// <summary>
    /// Every call adds one sync log row. Only the exact status "Success" flags daily rows, and both
    /// writes go out in a single SaveChangesAsync.
    /// </summary>
    public async Task MarkSyncedAsync(DateTime syncedAt, int recordsSynced, string status, string? errorMessage)
    {
        // For a null message, the lifted comparison is false, so null passes through unchanged;
        // longer messages keep their first 500 characters.
        if (errorMessage?.Length > 500) errorMessage = errorMessage[..500];

        beasContext.AnalyticsSyncs.Add(new AnalyticsSyncDB
        {
            SyncedAt = syncedAt,
            Status = status,
            RecordsSynced = recordsSynced,
            ErrorMessage = errorMessage
        });

        if (status == "Success")
        {
            // Unsynced rows are queried again here rather than taken from an earlier
            // GetUnsyncedDailyAsync result. Any row aggregated between the two calls is therefore
            // flagged "Y" as well.
            var unsynced = await beasContext.AnalyticsDaily
                .Where(d => d.Synced == "N" || d.Synced == null)
                .ToListAsync();

            foreach (var day in unsynced)
                day.Synced = "Y";
        }

        await beasContext.SaveChangesAsync();
    }
}
