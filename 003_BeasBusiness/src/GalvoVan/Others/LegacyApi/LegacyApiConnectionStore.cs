/*
 * Records the lifecycle of Legacy API Core processes as rows in a connections table, and reads
 * call analytics for the Legacy API from the same context. Each method creates its own DI scope
 * and, where a company is given, sets a tenant override on TenantProvider before resolving
 * BeasDbContext, so the context targets that company's database. Connection rows are matched by
 * port and a "Y"/"N" IsActive flag: a start deactivates active rows on the port and inserts a new
 * one, while activity and end calls update the active row. Every public and internal method
 * catches exceptions, logs a warning and returns an empty or zero result, so database failures
 * never reach callers.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.LegacyApi;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Models.ErrorLog;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.LegacyApi;

/// <summary>
/// Tracks Legacy API Core connections/instances in the database.
/// </summary>
public class LegacyApiConnectionStore
{
    /// <summary>
    /// Each call builds a fresh scope from this factory, so no DbContext is kept between calls and
    /// each call can point TenantProvider at a different company before the context is created.
    /// </summary>
    private readonly IServiceScopeFactory scopeFactory;
    private readonly ILogger<LegacyApiConnectionStore> logger;

    public LegacyApiConnectionStore(IServiceScopeFactory scopeFactory, ILogger<LegacyApiConnectionStore> logger)
    {
        this.scopeFactory = scopeFactory;
        this.logger = logger;
    }

     /// <summary>
    /// Gets the list of active connections (port + CompanyDB) from the database.
    /// </summary>
    public async Task<List<(int Port, string CompanyDB)>> GetActiveConnectionsAsync(string? companyDB = null)
    {
        try
        {
            using var scope = scopeFactory.CreateScope();
            // Override TenantProvider so we query the right per-company database
            if (!string.IsNullOrEmpty(companyDB))
            {
                // The override must run before BeasDbContext is resolved below, because the
                // context picks up its tenant when it is created; with a null or empty companyDB
                // the scope's default tenant is used.
                scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(companyDB);
            }
            var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
            
            // Logging the database name the context actually connects to shows whether the tenant
            // override took effect.
            logger.LogInformation("Querying BEASWEB_LEGACYAPI_CONNECTIONS in database: {Database}", db.Database.GetDbConnection().Database);
            
            // The query is read-only and projects only port and company, so no entities are
            // tracked.
            var results = await db.LegacyApiConnections
                .AsNoTracking()
                .Where(c => c.IsActive == "Y")
                .Select(c => new { c.Port, c.CompanyDB })
                .ToListAsync();

            logger.LogInformation("Found {Count} active Legacy API connections in DB.", results.Count);

            // A null CompanyDB becomes an empty string and surrounding spaces are removed, so
            // "ACME  " is returned as "ACME".
            return results.Select(c => (c.Port, (c.CompanyDB ?? "").Trim())).ToList();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to get active connections from DB");
            // An empty list is also the result for a database that has no active rows, so callers
            // cannot tell a failure from "nothing running".
            return new List<(int, string)>();
        }
    }

    /// <summary>
    /// Records a new Legacy API Core connection start in the database.
    /// </summary>
    internal async Task RecordConnectionStartAsync(LegacyApiInstance instance)
    {
        try
        {
            // CreateScopedDb hands over the scope, and this using disposes it together with the
            // context it owns.
            var (scope, db) = CreateScopedDb(instance.CompanyDB);
            using (scope)
            {
                // Close any existing active connections on the same port (for the same company)
                var existing = await db.LegacyApiConnections
                    .Where(c => c.Port == instance.Port && c.IsActive == "Y")
                    .ToListAsync();

                // Deactivating earlier rows and inserting the new one go through a single
                // SaveChanges, so they are committed together and the port is left with one active
                // row in this company's database.
                foreach (var conn in existing)
                {
                    conn.IsActive = "N";
                    conn.EndedAt = DateTime.Now;
                    conn.EndReason = "Replaced by new connection";
                }

                // Create new connection record scoped to this company
                var newConn = new LegacyApiConnectionDB
                {
                    Port = instance.Port,
                    CompanyDB = instance.CompanyDB,
                    IsExternal = instance.IsExternal ? "Y" : "N",
                    IsActive = "Y",
                    CreatedAt = DateTime.Now,
                    LastActivityAt = DateTime.Now,
                    TotalRequests = 0
                };
                db.LegacyApiConnections.Add(newConn);
                await db.SaveChangesAsync();
                // EF fills in the generated Id during SaveChanges; if saving throws,
                // DbConnectionId keeps its previous value.
                instance.DbConnectionId = newConn.Id;
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to record connection start for port {Port}", instance.Port);
        }
    }

     /// <summary>
    /// Records a Legacy API Core connection end/termination in the database.
    /// </summary>
    internal async Task RecordConnectionEndAsync(LegacyApiInstance instance, string reason)
    {
        try
        {
            var (scope, db) = CreateScopedDb(instance.CompanyDB);
            using (scope)
            {
                // The row is found by port and active flag, not by instance.DbConnectionId; if
                // several rows are active, only the first one returned is ended.
                var conn = await db.LegacyApiConnections
                    .FirstOrDefaultAsync(c => c.Port == instance.Port && c.IsActive == "Y");

                // When no active row exists, for example because the start was never recorded or a
                // newer start replaced it, nothing is written.
                if (conn != null)
                {
                    conn.IsActive = "N";
                    conn.EndedAt = DateTime.Now;
                    conn.EndReason = reason;
                    // LastActivityAt takes the instance's last-use time rather than the current
                    // time.
                    conn.LastActivityAt = instance.LastUsedUtc;
                    await db.SaveChangesAsync();
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to record connection end for port {Port}", instance.Port);
        }
    }

    /// <summary>
    /// Records a Legacy API Core connection activity update in the database.
    /// </summary>
    internal async Task RecordConnectionActivityAsync(LegacyApiInstance instance)
    {
        try
        {
            var (scope, db) = CreateScopedDb(instance.CompanyDB);
            using (scope)
            {
                var conn = await db.LegacyApiConnections
                    .FirstOrDefaultAsync(c => c.Port == instance.Port && c.IsActive == "Y");

                if (conn != null)
                {
                    conn.LastActivityAt = DateTime.Now;
                    // Each call counts one request on the active row, by reading the row,
                    // incrementing in memory and saving.
                    conn.TotalRequests++;
                    await db.SaveChangesAsync();
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to update activity for port {Port}", instance.Port);
        }
    }

    /// <summary>
    /// Marks orphaned/active connections for a specific port as ended in the database.
    /// Useful when a port is in use and we cannot monitor the connection actively.
    /// </summary>
    public async Task MarkOrphanedConnectionEndedAsync(int port, string? companyDB = null)
    {
        try
        {
            using var scope = scopeFactory.CreateScope();
            // This follows the same rule as GetActiveConnectionsAsync: the tenant is overridden
            // only when a company is given, and only before the context is resolved.
            if (!string.IsNullOrEmpty(companyDB))
            {
                scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(companyDB);
            }
            var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();

            var conns = await db.LegacyApiConnections
                .Where(c => c.Port == port && c.IsActive == "Y")
                .ToListAsync();

            // Every active row on the port is ended here, unlike RecordConnectionEndAsync, which
            // ends only the first match.
            foreach (var conn in conns)
            {
                conn.IsActive = "N";
                conn.EndedAt = DateTime.Now;
                conn.EndReason = "Orphaned (process not responding)";
            }

            // When nothing matched, no SaveChanges round trip is made.
            if (conns.Count > 0)
            {
                await db.SaveChangesAsync();
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to mark orphaned connection as ended for port {Port}", port);
        }
    }

    /// <summary>
    /// Records a port-in-use error in the ERROR_LOG system to notify the client.
    /// </summary>
    public async Task RecordPortInUseErrorAsync(string companyDB, int port, string message)
    {
        try
        {
            using var scope = scopeFactory.CreateScope();
            // Override TenantProvider so ErrorLogRepository queries the right company
            scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(companyDB);

            // The repository is resolved after the override so that it writes to the named
            // company's error log.
            var errorRepo = scope.ServiceProvider.GetRequiredService<IErrorLogRepository>();
            // These fixed values describe a synthetic system request, so the entry shows up like
            // an HTTP 503 on a start path that includes the port.
            var dto = new ErrorLogDto
            {
                Severity = "Warning",
                ExceptionType = "PortInUseException",
                Message = message,
                StackTrace = "",
                Method = "SYSTEM",
                Path = $"/legacy-api/start/{port}",
                StatusCode = 503,
                UserCode = "SYSTEM",
                IpAddress = "127.0.0.1",
                UserAgent = "BeasWebServer/LegacyApiProcessManager"
            };
            await errorRepo.RecordErrorAsync(dto);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to record port-in-use error for port {Port}", port);
        }
    }

    /// <summary>
    /// Queries analytics KPIs for Legacy API from the database.
    /// </summary>
    public async Task<object> GetAnalyticsKpisAsync(int days, string? version)
    {
        try
        {
            using var scope = scopeFactory.CreateScope();
            // No tenant override is applied in the analytics methods; they query whichever tenant
            // the new scope's TenantProvider resolves by default.
            var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
            // The window starts at midnight: with days = 7 it covers today plus the seven previous
            // full days.
            var startDate = DateTime.Today.AddDays(-days);

            var totalCalls = await db.AnalyticsApiCalls.AsNoTracking()
                .CountAsync(a => a.Source == "BeasLegacyAPI" && a.CreatedAt >= startDate && (version == null || a.Version == version));
            // The average is only computed when at least one call matched, so an empty window
            // yields 0 instead of averaging no rows.
            var avgDuration = totalCalls > 0
                ? await db.AnalyticsApiCalls.AsNoTracking()
                    .Where(a => a.Source == "BeasLegacyAPI" && a.CreatedAt >= startDate && (version == null || a.Version == version))
                    .AverageAsync(a => a.Duration)
                : 0;
            var failedCount = await db.AnalyticsApiCalls.AsNoTracking()
                .CountAsync(a => a.Source == "BeasLegacyAPI" && a.CreatedAt >= startDate && a.StatusCode >= 400 && (version == null || a.Version == version));

            // Math.Round rounds midpoints to even, so an average of 123.6 gives 124 and 122.5
            // gives 122.
            return new
            {
                totalCalls,
                avgDurationMs = Math.Round(avgDuration, 0),
                errorCount = failedCount
            };
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to get Legacy API analytics KPIs");
            // The fallback uses the same property names as the success result, so consumers see
            // the same shape with zeros.
            return new { totalCalls = 0, avgDurationMs = 0d, errorCount = 0 };
        }
    }

    /// <summary>
    /// Gets the methods breakdown from the database.
    /// </summary>
    public async Task<List<object>> GetMethodBreakdownAsync(int days, string? version)
    {
        try
        {
            using var scope = scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
            var startDate = DateTime.Today.AddDays(-days);

            // The database does the grouping and counting, most frequent entity first; calls with
            // a null EntityName form their own group.
            var breakdown = await db.AnalyticsApiCalls
                .AsNoTracking()
                .Where(a => a.Source == "BeasLegacyAPI" && a.CreatedAt >= startDate && (version == null || a.Version == version))
                .GroupBy(a => a.EntityName)
                .Select(g => new { EntityName = g.Key, Count = g.Count() })
                .OrderByDescending(g => g.Count)
                .ToListAsync();

            // The anonymous items are boxed to object to fit the declared return type.
            return breakdown.Cast<object>().ToList();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to get Legacy API method breakdown");
            return new List<object>();
        }
    }

    /// <summary>
    /// Gets recent API call records from the database.
    /// </summary>
    public async Task<List<object>> GetRecentCallsAsync(int limit, string? version)
    {
        try
        {
            using var scope = scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();

            // Unlike the other analytics queries there is no date window: the newest calls first,
            // capped at limit, with text fields trimmed and nulls turned into empty strings.
            var records = await db.AnalyticsApiCalls
                .AsNoTracking()
                .Where(a => a.Source == "BeasLegacyAPI" && (version == null || a.Version == version))
                .OrderByDescending(a => a.CreatedAt)
                .Take(limit)
                .Select(a => new
                {
                    a.Id,
                    UserCode = (a.UserCode ?? "").Trim(),
                    Method = (a.Method ?? "").Trim(),
                    Path = (a.Path ?? "").Trim(),
                    a.StatusCode,
                    a.Duration,
                    EntityName = (a.EntityName ?? "").Trim(),
                    Operation = (a.Operation ?? "").Trim(),
                    Version = (a.Version ?? "").Trim(),
                    a.CreatedAt
                })
                .ToListAsync();

            return records.Cast<object>().ToList();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to get recent Legacy API calls");
            return new List<object>();
        }
    }

    /// <summary>
    /// Gets daily call counts for chart from the database.
    /// </summary>
    public async Task<List<LegacyApiConnectionChartPointDto>> GetAnalyticsChartAsync(int days, string? version)
    {
        try
        {
            using var scope = scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();

            var startDate = DateTime.Today.AddDays(-days);
            // Only the date part of each timestamp is fetched; grouping and counting happen in
            // memory after ToListAsync, and rows without CreatedAt are excluded.
            var dailyCounts = (await db.AnalyticsApiCalls.AsNoTracking()
                .Where(a => a.Source == "BeasLegacyAPI" && a.CreatedAt != null && a.CreatedAt >= startDate && (version == null || a.Version == version))
                .Select(a => a.CreatedAt!.Value.Date)
                .ToListAsync())
                .GroupBy(d => d)
                .ToDictionary(g => g.Key, g => g.Count());

            var points = new List<LegacyApiConnectionChartPointDto>();
            // The loop is inclusive, so it yields days + 1 points: days = 7 gives eight dates from
            // startDate through today, and days = 0 gives only today. Dates with no calls get a
            // count of 0.
            for (int i = 0; i <= days; i++)
            {
                // startDate is at midnight, so each date matches the .Date keys in dailyCounts
                // exactly.
                var date = startDate.AddDays(i);
                points.Add(new LegacyApiConnectionChartPointDto
                {
                    Date = date.ToString("yyyy-MM-dd"),
                    Count = dailyCounts.TryGetValue(date, out var c) ? c : 0
                });
            }

            return points;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to get Legacy API analytics chart");
            return new List<LegacyApiConnectionChartPointDto>();
        }
    }

    /// <summary>
    /// Creates a scoped BeasDbContext with the TenantProvider overridden to the given CompanyDB.
    /// Returns both the scope (to be disposed by caller) and the db.
    /// </summary>
    private (IServiceScope scope, BeasDbContext db) CreateScopedDb(string? companyDB)
    {
        // Unlike the inline scope setup elsewhere, this helper always sets the override, even for
        // a null company. The caller owns the returned scope and must dispose it, which also
        // disposes the context.
        var scope = scopeFactory.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(companyDB);
        return (scope, scope.ServiceProvider.GetRequiredService<BeasDbContext>());
    }
}
