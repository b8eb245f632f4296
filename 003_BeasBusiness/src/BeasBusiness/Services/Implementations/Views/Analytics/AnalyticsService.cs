/*
 * Stores page-view pings and API-call records in analytics tables and reads them back as KPIs,
 * per-day series, top lists and recent rows, each limited to a trailing window of days and an
 * optional version. Page views are upserted by visit id under a process-wide semaphore, while API
 * calls are inserted in batches with no lock. AggregateDailyAsync rolls one day into a daily
 * totals row marked "N". GetUnsyncedDailyAsync returns the days not yet sent, and MarkSyncedAsync
 * logs the attempt and flips those days to "Y". All methods share the one injected context and
 * commit through its SaveChangesAsync.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Analytics;

public class AnalyticsService : IAnalyticsRepository
{
    /// <summary>
    /// Every method reads and writes through this context. Entities loaded without AsNoTracking, as
    /// in AggregateDailyAsync and MarkSyncedAsync, are changed in place and committed by a later
    /// SaveChangesAsync.
    /// </summary>
    private readonly BeasDbContext beasContext;

    public AnalyticsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Upserts by VisitId. If a row with that VisitId exists, only its Duration and PageTitle
    /// change; otherwise a new row is inserted. For example, pings of 5, 12 and then 8 for one
    /// visit leave a single row with Duration 12.
    /// </summary>
    public async Task RecordPageViewAsync(PageViewDto pageView)
    {
        // All ping writes go through one lock so the read-then-update below
        // can't interleave with a concurrent ping for the same page and
        // create duplicate rows.
        await pageViewWriteLock.WaitAsync();
        // The finally block releases the static semaphore even when a query or SaveChangesAsync
        // throws. Without it, one failure would leave the lock taken and every later ping would
        // wait forever.
        try
        {
            // A ping with no VisitId skips the lookup, so each such ping inserts its own row.
            if (!string.IsNullOrEmpty(pageView.VisitId))
            {
                var existing = await beasContext.AnalyticsPageViews
                    .FirstOrDefaultAsync(p => p.VisitId == pageView.VisitId);
                if (existing != null)
                {
                    // Duration only ever grows, so a shorter later ping never shrinks it. The
                    // title, by contrast, is always overwritten, and a null or empty title becomes
                    // "".
                    if (pageView.Duration > existing.Duration) existing.Duration = pageView.Duration;
                    existing.PageTitle = Truncate(pageView.PageTitle, 200);
                    await beasContext.SaveChangesAsync();
                    return;
                }
            }

            // Strings are cut to fixed maximum lengths, and null or empty values are stored as "".
            // CreatedAt is taken from the server's local clock, not from the client.
            var entity = new PageViewDB
            {
                UserCode = Truncate(pageView.UserCode, 50),
                PagePath = Truncate(pageView.PagePath, 500),
                PageTitle = Truncate(pageView.PageTitle, 200),
                Duration = pageView.Duration,
                Version = Truncate(pageView.Version, 50),
                VisitId = Truncate(pageView.VisitId, 50),
                Route = Truncate(pageView.Route, 200),
                CreatedAt = DateTime.Now
            };
            beasContext.AnalyticsPageViews.Add(entity);
            await beasContext.SaveChangesAsync();
        }
        finally
        {
            pageViewWriteLock.Release();
        }
    }

    /// <summary>
    /// The semaphore is static with a count of 1, so one page-view write runs at a time across
    /// every instance of this service in the process. It does nothing to coordinate separate
    /// processes.
    /// </summary>
    private static readonly SemaphoreSlim pageViewWriteLock = new(1, 1);

    /// <summary>
    /// Null or empty input gives "". A longer string keeps only its first max characters, so
    /// Truncate("abcdef", 3) returns "abc".
    /// </summary>
    private static string Truncate(string? value, int max) =>
        string.IsNullOrEmpty(value) ? "" : value.Length > max ? value[..max] : value;

    /// <summary>
    /// Wraps the single call in a one-element collection so that one-off and batched records share
    /// the same mapping and save path.
    /// </summary>
    public Task RecordApiCallAsync(ApiCallDto apiCall) =>
        RecordApiCallsAsync([apiCall]);

    /// <summary>
    /// The whole batch is added and committed with one SaveChangesAsync. Source falls back to
    /// "BeasWeb" only when it is null, and CreatedAt falls back to the local time now only when the
    /// caller supplies none.
    /// </summary>
    public async Task RecordApiCallsAsync(IReadOnlyCollection<ApiCallDto> apiCalls,
        CancellationToken cancellationToken = default)
    {
        // An empty batch returns before any database round trip.
        if (apiCalls.Count == 0) return;

        beasContext.AnalyticsApiCalls.AddRange(apiCalls.Select(apiCall => new ApiCallDB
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
            CreatedAt = apiCall.CreatedAt ?? DateTime.Now
        }));
        await beasContext.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// The window starts at local midnight, AdminQueryBounds.Days(days) days back, so it covers
    /// those full days plus today so far. For example, with a normalized value of 30, a call on the
    /// 31st starts at midnight on the 1st.
    /// </summary>
    public async Task<AnalyticsKpiDto> GetKpisAsync(int days = 30, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-AdminQueryBounds.Days(days));

        // Records without a Version are excluded when filtering by version.
        var pvQuery = beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= startDate
                        && (version == null || p.Version == version));

        var apiQuery = beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= startDate
                        && (version == null || a.Version == version));

        // Unique users are counted only from page views with a non-null user code, so a user seen
        // only in API calls is not counted.
        var uniqueUsers = await pvQuery
            .Where(p => p.UserCode != null)
            .Select(p => p.UserCode)
            .Distinct()
            .CountAsync();

        var totalApiCalls = await apiQuery.CountAsync();
        var totalPageViews = await pvQuery.CountAsync();

        // One grouped query returns a count per non-Read operation. Any operation missing from the
        // results becomes 0 through the ?? 0 below.
        var crudCounts = await apiQuery
            .Where(a => a.Operation != null && a.Operation != "Read")
            .GroupBy(a => a.Operation)
            .Select(g => new { Operation = g.Key!, Count = g.Count() })
            .ToListAsync();

        var creates = crudCounts.FirstOrDefault(c => c.Operation == "Create")?.Count ?? 0;
        var updates = crudCounts.FirstOrDefault(c => c.Operation == "Update")?.Count ?? 0;
        var deletes = crudCounts.FirstOrDefault(c => c.Operation == "Delete")?.Count ?? 0;

        // A login here is any POST whose path contains "auth/login", whatever its status code.
        // AggregateDailyAsync counts only 2xx responses, so the two totals can differ.
        var totalLogins = await apiQuery
            .Where(a => a.Path != null && a.Path.Contains("auth/login")
                        && a.Method == "POST")
            .CountAsync();

        // A session is one user's summed positive durations on one calendar day, divided by 60.
        // The KPI is the mean over all user-days. For example, user A with 120 and 60 on one day
        // gives 3.0, user B with 300 gives 5.0, and the average is 4.0. Rows with a null user code
        // form their own group.
        var sessionDurations = await pvQuery
            .Where(p => p.Duration > 0)
            .GroupBy(p => new { p.UserCode, Day = p.CreatedAt!.Value.Date })
            .Select(g => g.Sum(p => p.Duration) / 60.0)
            .ToListAsync();

        return new AnalyticsKpiDto
        {
            TotalPageViews = totalPageViews,
            TotalApiCalls = totalApiCalls,
            UniqueUsers = uniqueUsers,
            TotalCreates = creates,
            TotalUpdates = updates,
            TotalDeletes = deletes,
            TotalLogins = totalLogins,
            AvgSessionDurationMinutes = sessionDurations.Count > 0 ? sessionDurations.Average() : 0
        };
    }

    /// <summary>
    /// Only each matching row's date is loaded. Rows are then grouped and counted in memory, and
    /// FillDateRange turns the result into a series with no gaps.
    /// </summary>
    public async Task<List<AnalyticsChartPointDto>> GetPageViewsOverTimeAsync(int days, string? version = null)
    {
        days = AdminQueryBounds.Days(days);
        var startDate = DateTime.Today.AddDays(-days);
        var grouped = (await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= startDate
                        && (version == null || p.Version == version))
            .Select(p => p.CreatedAt!.Value.Date)
            .ToListAsync())
            .GroupBy(d => d)
            .ToDictionary(g => g.Key, g => g.Count());

        return FillDateRange(startDate, days, grouped);
    }

    /// <summary>
    /// Works the same way as the page-view series, but over API-call rows.
    /// </summary>
    public async Task<List<AnalyticsChartPointDto>> GetApiCallsOverTimeAsync(int days, string? version = null)
    {
        days = AdminQueryBounds.Days(days);
        var startDate = DateTime.Today.AddDays(-days);
        var grouped = (await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= startDate
                        && (version == null || a.Version == version))
            .Select(a => a.CreatedAt!.Value.Date)
            .ToListAsync())
            .GroupBy(d => d)
            .ToDictionary(g => g.Key, g => g.Count());

        return FillDateRange(startDate, days, grouped);
    }

    /// <summary>
    /// Emits days + 1 points, from startDate through today, and gives 0 to any date absent from
    /// grouped. For example, days = 7 yields 8 points. Both the keys and the generated dates are
    /// midnight values, so the lookups match.
    /// </summary>
    private static List<AnalyticsChartPointDto> FillDateRange(DateTime startDate, int days, Dictionary<DateTime, int> grouped)
    {
        var result = new List<AnalyticsChartPointDto>();
        for (int i = 0; i <= days; i++)
        {
            var date = startDate.AddDays(i);
            result.Add(new AnalyticsChartPointDto
            {
                Date = date,
                Count = grouped.TryGetValue(date, out var count) ? count : 0
            });
        }
        return result;
    }

    /// <summary>
    /// Groups page views by path, with a null path shown as "", and sorts by view count. The
    /// average duration includes rows with Duration 0, and the number of rows is capped by
    /// AdminQueryBounds.Rows(limit).
    /// </summary>
    public async Task<List<TopPageDto>> GetTopPagesAsync(int days, int limit = 20, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-AdminQueryBounds.Days(days));
        return await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= startDate
                        && (version == null || p.Version == version))
            .GroupBy(p => p.PagePath)
            .Select(g => new TopPageDto
            {
                PagePath = g.Key ?? "",
                ViewCount = g.Count(),
                AvgDurationSeconds = g.Average(p => p.Duration)
            })
            .OrderByDescending(t => t.ViewCount)
            .Take(AdminQueryBounds.Rows(limit))
            .ToListAsync();
    }

    /// <summary>
    /// Drops rows with a null or empty entity name, then counts each CRUD operation per entity in
    /// the database. The anonymous rows are mapped to TopEntityDto in memory after the query runs.
    /// </summary>
    public async Task<List<TopEntityDto>> GetTopEntitiesAsync(int days, int limit = 20, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-AdminQueryBounds.Days(days));
        var rows = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= startDate && a.EntityName != null && a.EntityName != ""
                        && (version == null || a.Version == version))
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
            .Take(AdminQueryBounds.Rows(limit))
            .ToListAsync();
        return rows.Select(d => new TopEntityDto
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
    /// Runs two per-user queries and merges them in memory. A user found in either source is
    /// included, and a missing count becomes 0. LastActive comes only from API calls, so a user
    /// seen only in page views gets null. Users are ranked by API calls plus page views.
    /// </summary>
    public async Task<List<TopUserDto>> GetTopUsersAsync(int days, int limit = 20, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-AdminQueryBounds.Days(days));

        var pageViews = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= startDate && p.UserCode != null && p.UserCode != ""
                        && (version == null || p.Version == version))
            .GroupBy(p => p.UserCode)
            .Select(g => new { UserCode = g.Key ?? "", PageViews = g.Count() })
            .ToListAsync();

        var apiCalls = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= startDate && a.UserCode != null && a.UserCode != ""
                        && (version == null || a.Version == version))
            .GroupBy(a => a.UserCode)
            .Select(g => new { UserCode = g.Key ?? "", ApiCalls = g.Count(), LastActive = g.Max(a => a.CreatedAt) })
            .ToListAsync();

        return pageViews.Select(p => p.UserCode)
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
            .Take(AdminQueryBounds.Rows(limit))
            .ToList();
    }

    /// <summary>
    /// Unlike the KPI counts, this breakdown includes "Read" and any other non-empty operation
    /// value, sorted by count.
    /// </summary>
    public async Task<List<CrudBreakdownDto>> GetCrudBreakdownAsync(int days, string? version = null)
    {
        var startDate = DateTime.Today.AddDays(-AdminQueryBounds.Days(days));
        return await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= startDate && a.Operation != null && a.Operation != ""
                        && (version == null || a.Version == version))
            .GroupBy(a => a.Operation)
            .Select(g => new CrudBreakdownDto { Operation = g.Key ?? "", Count = g.Count() })
            .OrderByDescending(c => c.Count)
            .ToListAsync();
    }

    /// <summary>
    /// Has no date window: it returns the newest rows up to the bounded limit. The mapper
    /// expression is compiled on each call and then applied in memory.
    /// </summary>
    public async Task<List<ApiCallDto>> GetRecentApiCallsAsync(int limit = 100, string? version = null)
    {
        var entities = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => version == null || a.Version == version)
            .OrderByDescending(a => a.CreatedAt)
            .Take(AdminQueryBounds.Rows(limit))
            .ToListAsync();
        return entities.Select(Mappings.Analytics.ApiCallMapper.FromDbToDto.Compile()).ToList();
    }

    /// <summary>
    /// Mirrors GetRecentApiCallsAsync for page-view rows.
    /// </summary>
    public async Task<List<PageViewDto>> GetRecentPageViewsAsync(int limit = 100, string? version = null)
    {
        var entities = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => version == null || p.Version == version)
            .OrderByDescending(p => p.CreatedAt)
            .Take(AdminQueryBounds.Rows(limit))
            .ToListAsync();
        return entities.Select(Mappings.Analytics.PageViewMapper.FromDbToDto.Compile()).ToList();
    }

    /// <summary>
    /// Gathers versions from both tables, each one deduplicated in the database before loading.
    /// </summary>
    public async Task<List<string>> GetAvailableVersionsAsync()
    {
        // Filter distinct values in the DB rather than materializing every row
        var apiVersions = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.Version != null && a.Version != "")
            .Select(a => a.Version!)
            .Distinct()
            .ToListAsync();

        var pvVersions = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.Version != null && p.Version != "")
            .Select(p => p.Version!)
            .Distinct()
            .ToListAsync();

        // Trimming happens after the database Distinct, so values such as " 1.2" and "1.2" are
        // merged here. The final order is descending string order, so "9.0" comes before "10.0".
        return apiVersions.Concat(pvVersions)
            .Select(v => v.Trim())
            .Where(v => v.Length > 0)
            .Distinct()
            .OrderByDescending(v => v)
            .ToList();
    }

    /// <summary>
    /// Recomputes the totals for the local day [dayStart, dayEnd) and writes them over that day's
    /// row, or adds a new row. Running it again for the same day updates the numbers but leaves
    /// Synced unchanged. A day already marked "Y" is therefore not offered for sending again.
    /// </summary>
    public async Task AggregateDailyAsync(DateTime date)
    {
        var dayStart = date.Date;
        var dayEnd = dayStart.AddDays(1);

        // These rows are loaded with tracking because they are changed or removed before the final
        // save.
        var existingRows = await beasContext.AnalyticsDaily
            .Where(d => d.Date == dayStart)
            .OrderBy(d => d.Id)
            .ToListAsync();
        var existing = existingRows.FirstOrDefault();
        // Stray duplicate rows for a day are merged into the first: the day counts
        // as sent if any copy was already sent, and the extras are removed.
        if (existing != null && existingRows.Count > 1)
        {
            if (existingRows.Any(d => d.Synced == "Y"))
                existing.Synced = "Y";
            beasContext.AnalyticsDaily.RemoveRange(existingRows.Skip(1));
        }

        var uniqueUsers = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= dayStart && p.CreatedAt < dayEnd && p.UserCode != null)
            .Select(p => p.UserCode)
            .Distinct()
            .CountAsync();

        var apiQuery = beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= dayStart && a.CreatedAt < dayEnd);

        var totalApiCalls = await apiQuery.CountAsync();
        // Only 2xx responses count as logins here.
        var totalLogins = await apiQuery
            .Where(a => a.Path != null && a.Path.Contains("auth/login")
                        && a.Method == "POST" && a.StatusCode >= 200 && a.StatusCode < 300)
            .CountAsync();

        var totalPageViews = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= dayStart && p.CreatedAt < dayEnd)
            .CountAsync();

        var totalCreates = await apiQuery.Where(a => a.Operation == "Create").CountAsync();
        var totalUpdates = await apiQuery.Where(a => a.Operation == "Update").CountAsync();
        var totalDeletes = await apiQuery.Where(a => a.Operation == "Delete").CountAsync();

        // A session here is a user's summed positive durations for the day, divided by 60. Decimal
        // division keeps the result exact to the column type rather than using double.
        var sessionDurations = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= dayStart && p.CreatedAt < dayEnd
                        && p.Duration > 0)
            .GroupBy(p => p.UserCode)
            .Select(g => g.Sum(p => p.Duration) / 60.0m)
            .ToListAsync();

        // A day with no positive durations records an average of 0.
        var avgSessionDurationMinutes = sessionDurations.Count > 0
            ? sessionDurations.Average()
            : 0m;

        if (existing != null)
        {
            existing.UniqueUsers = uniqueUsers;
            existing.TotalLogins = totalLogins;
            existing.TotalPageViews = totalPageViews;
            existing.TotalApiCalls = totalApiCalls;
            existing.TotalCreates = totalCreates;
            existing.TotalUpdates = totalUpdates;
            existing.TotalDeletes = totalDeletes;
            existing.AvgSessionDurationMinutes = avgSessionDurationMinutes;
        }
        else
        {
            // A new day starts with Synced set to "N", so the next GetUnsyncedDailyAsync picks it
            // up.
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
                AvgSessionDurationMinutes = avgSessionDurationMinutes,
                Synced = "N"
            });
        }

        // A single save commits the duplicate removal, the updated or new totals, and the Synced
        // merge together.
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Max is taken over a nullable value, so an empty table yields null rather than an error.
    /// </summary>
    public async Task<DateTime?> GetLastAggregatedDayAsync() =>
        await beasContext.AnalyticsDaily.AsNoTracking().MaxAsync(d => (DateTime?)d.Date);

    public async Task<List<DailyAnalyticsDto>> GetUnsyncedDailyAsync()
    {
        // Rows without a Synced flag count as not yet sent.
        var entities = await beasContext.AnalyticsDaily
            .AsNoTracking()
            .Where(d => d.Synced == "N" || d.Synced == null)
            .ToListAsync();

        if (entities.Count == 0) return [];

        // A day whose totals were already sent is not sent again,
        // even if a duplicate row for that day exists.
        var unsyncedDays = entities.Select(d => d.Date).Distinct().ToList();
        // Finds which of those dates already has a row marked "Y". The list passed to Contains
        // becomes an IN filter on the date.
        var alreadySentDays = await beasContext.AnalyticsDaily
            .AsNoTracking()
            .Where(d => d.Synced == "Y" && unsyncedDays.Contains(d.Date))
            .Select(d => d.Date)
            .ToListAsync();

        // One totals row per day — the freshest copy if a day somehow has duplicates.
        var toSend = entities
            .Where(d => !alreadySentDays.Contains(d.Date))
            .GroupBy(d => d.Date)
            .Select(day => day.MaxBy(d => d.Id)!)
            .OrderBy(d => d.Date);

        // The mapper expression is compiled on each call and applied to the rows already in
        // memory.
        return toSend.Select(Mappings.Analytics.DailyAnalyticsMapper.FromDbToDto.Compile()).ToList();
    }

    /// <summary>
    /// Returns full per-day group counts: page views by route and path, and API calls by entity,
    /// operation, source and user agent. The lists are neither sorted nor limited.
    /// </summary>
    public async Task<DailyUsageBreakdown> GetDailyUsageBreakdownAsync(DateTime date)
    {
        var dayStart = date.Date;
        var dayEnd = dayStart.AddDays(1);

        var topPages = await beasContext.AnalyticsPageViews
            .AsNoTracking()
            .Where(p => p.CreatedAt >= dayStart && p.CreatedAt < dayEnd)
            .GroupBy(p => new { p.Route, p.PagePath })
            .Select(g => new PageViewCount(g.Key.Route, g.Key.PagePath, g.Count()))
            .ToListAsync();

        var topApiCalls = await beasContext.AnalyticsApiCalls
            .AsNoTracking()
            .Where(a => a.CreatedAt >= dayStart && a.CreatedAt < dayEnd)
            .GroupBy(a => new { a.EntityName, a.Operation, a.Source, a.UserAgent })
            .Select(g => new ApiCallCount(
                g.Key.EntityName,
                g.Key.Operation,
                g.Key.Source,
                g.Key.UserAgent,
                g.Count()))
            .ToListAsync();

        return new DailyUsageBreakdown(dayStart, topPages, topApiCalls);
    }

    /// <summary>
    /// Records one sync log row and marks the given days as sent. RecordsSynced is the number of
    /// days passed in, and the days are flagged "Y" whatever the status string is.
    /// </summary>
    public async Task MarkSyncedAsync(DateTime syncedAt, IReadOnlyCollection<DateTime> syncedDays, string status, string? errorMessage)
    {
        // Error messages longer than 500 characters keep only their first 500.
        if (errorMessage is { Length: > 500 })
        {
            errorMessage = errorMessage[..500];
        }

        beasContext.AnalyticsSyncs.Add(new AnalyticsSyncDB
        {
            SyncedAt = syncedAt,
            Status = status,
            RecordsSynced = syncedDays.Count,
            ErrorMessage = errorMessage
        });

        var sentDayDates = syncedDays.ToList();
        // An empty day list skips the query. Otherwise every row for each listed date is flagged,
        // including any duplicates.
        var sentDays = sentDayDates.Count == 0
            ? []
            : await beasContext.AnalyticsDaily
                .Where(d => sentDayDates.Contains(d.Date))
                .ToListAsync();

        foreach (var day in sentDays)
        {
            day.Synced = "Y";
        }

        // One save commits the sync log row and the Synced flags together.
        await beasContext.SaveChangesAsync();
    }
}
