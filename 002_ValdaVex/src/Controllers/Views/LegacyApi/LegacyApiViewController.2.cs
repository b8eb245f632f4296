/*
 * Exposes monitoring and control endpoints for legacy API instances, using three sources. The
 * process manager gives live instance state, kills instances and hands out instance leases. The
 * database context gives connection history and day counts. The connection store gives analytics.
 * The terminal endpoints lease an instance for the caller's CompanyDB claim and build a Terminal
 * 2.0 URL on the host the caller used. JSON results are written with the PascalCase options.
 */
namespace ValdaVex.Controllers.Views.LegacyApi;

using System.Text.Json;
using ValdaVex.Others.Shared;
using ValdaVex.Controllers.Bases;
using BeasBusiness.Data;
using BeasBusiness.Models.LegacyApi;
using BeasBusiness.Others.LegacyApi;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

[Route("api/views/legacy-api")]
[Tags("Legacy API")]
public class LegacyApiViewController : BaseViewController
{
    private readonly LegacyApiProcessManager processManager;
    private readonly BeasDbContext beasContext;
    private readonly LegacyApiConnectionStore connectionStore;
    private readonly LegacyApiSettings legacyApiSettings;

    public LegacyApiViewController(
        LegacyApiProcessManager processManager,
        BeasDbContext beasContext,
        LegacyApiConnectionStore connectionStore,
        IOptions<LegacyApiSettings> legacyApiSettings)
    {
        this.processManager = processManager;
        this.beasContext = beasContext;
        this.connectionStore = connectionStore;
        this.legacyApiSettings = legacyApiSettings.Value;
    }

    /// <summary>Inspects the runtime environment of the legacy API.</summary>
    [HttpGet("environment")]
    [ProducesResponseType(typeof(LegacyApiEnvironmentDto), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetEnvironment()
    {
        // Task.Run runs the synchronous inspection on a thread-pool thread, which the request then
        // awaits.
        var dto = await Task.Run(() => LegacyApiEnvironmentDiagnostics.Inspect(legacyApiSettings));
        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Returns the current status of all instances and statistics.</summary>
    [HttpGet("status")]
    [ProducesResponseType(typeof(LegacyApiStatusDto), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetStatus()
    {
        // TotalToday in the in-memory snapshot is overwritten just below with the database count.
        var status = processManager.GetStatus();

        // Today's connection count from the database (independent of in-memory state
        // so a kill before reading the page does not lose the daily counter).
        var today = DateTime.Today;
        // Today is local midnight, so only connections created since then count; rows with a null
        // CreatedAt do not match the comparison and are not counted.
        status.TotalToday = await beasContext.LegacyApiConnections
            .AsNoTracking()
            .CountAsync(c => c.CreatedAt >= today);

        return new JsonResult(status, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Kills a specific WebAppl instance by port.</summary>
    [HttpPost("{port}/kill")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> KillInstance([FromRoute] int port)
    {
        await processManager.KillInstance(port);
        return NoContent();
    }

    /// <summary>Returns the latest 200 connection history records from the database.</summary>
    [HttpGet("history")]
    [ProducesResponseType(typeof(List<LegacyApiConnectionDto>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetHistory()
    {
        // The query returns at most 200 rows, newest first, and runs before the mapping, so the
        // trimming and flag checks below run in memory.
        var dbRecords = await beasContext.LegacyApiConnections
            .AsNoTracking()
            .OrderByDescending(c => c.CreatedAt)
            .Take(200)
            .ToListAsync();

        // Flags are stored as "Y" strings, so any other value, including null, maps to false; null
        // text columns become empty strings before trimming.
        var result = dbRecords.Select(c => new LegacyApiConnectionDto
        {
            Id = c.Id,
            Port = c.Port,
            CompanyDB = (c.CompanyDB ?? "").Trim(),
            IsExternal = c.IsExternal == "Y",
            IsActive = c.IsActive == "Y",
            CreatedAt = c.CreatedAt,
            LastActivityAt = c.LastActivityAt,
            EndedAt = c.EndedAt,
            EndReason = (c.EndReason ?? "").Trim(),
            TotalRequests = c.TotalRequests,
        }).ToList();

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Returns a simple chart series over the last <paramref name="days"/> days (count of connections open on each day).</summary>
    [HttpGet("chart")]
    [ProducesResponseType(typeof(List<LegacyApiConnectionChartPointDto>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetChart([FromQuery] int days = 30)
    {
        var today = DateTime.Today;
        // A negative day count returns an empty series instead of running the query.
        if (days < 0)
        {
            return new JsonResult(new List<LegacyApiConnectionChartPointDto>(), RenrizaJsonOptions.PascalCase);
        }

        // Capping days keeps since at or after DateTime.MinValue, so AddDays cannot go out of
        // range for a very large request.
        days = Math.Min(days, (today - DateTime.MinValue).Days);
        var since = today.AddDays(-days);

        // Every row with a creation time is loaded, with no date filter; the loop below decides
        // which rows fall in the window.
        var rows = await beasContext.LegacyApiConnections
            .AsNoTracking()
            .Where(c => c.CreatedAt != null)
            .Select(c => new
            {
                Created = c.CreatedAt!.Value,
                c.IsActive,
                c.EndedAt,
            })
            .ToListAsync();

        // Difference array: slot i stands for day since+i, and the extra slot keeps delta[endIdx +
        // 1] in range when endIdx equals days.
        var delta = new int[days + 2];
        foreach (var c in rows)
        {
            // A connection created before since is clamped to slot 0, so it counts from the first
            // day of the window; one created after today is skipped.
            long startIdx = Math.Max(0, (c.Created.Date - since).Days);
            if (startIdx > days)
            {
                continue;
            }

            long endIdx;
            // An active connection is counted through today, the last slot.
            if (c.IsActive == "Y")
            {
                endIdx = days;
            }
            else if (c.EndedAt.HasValue)
            {
                // An ended connection is counted up to and including its end day, capped at today.
                endIdx = Math.Min(days, (c.EndedAt.Value.Date - since).Days);
            }
            else
            {
                // An inactive connection with no end time cannot be placed and is left out.
                continue;
            }

            // This skips connections that ended before the window began, where the end slot is
            // negative, and any whose end day comes before their creation day.
            if (endIdx < startIdx)
            {
                continue;
            }

            // Example with days 3: created on since+1 and ended on since+2 gives delta[1]++ and
            // delta[3]--. The running sum below then yields counts 0, 1, 1, 0.
            delta[startIdx]++;
            delta[endIdx + 1]--;
        }

        var points = new List<LegacyApiConnectionChartPointDto>();
        var count = 0;
        // Produces days + 1 points, from since through today inclusive; the running sum of delta
        // is the number of connections open on that day.
        for (var i = 0; i <= days; i++)
        {
            var date = since.AddDays(i);
            count += delta[i];
            points.Add(new LegacyApiConnectionChartPointDto
            {
                Date = date.ToString("yyyy-MM-dd"),
                Count = count,
            });
        }

        return new JsonResult(points, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>KPIs system-wide: total calls, active users, avg transactions/session, avg session duration, top methods.</summary>
    [HttpGet("analytics-kpis")]
    public async Task<IActionResult> GetAnalyticsKpis([FromQuery] int days = 30, [FromQuery] string? version = null)
    {
        // This endpoint and the next three forward their arguments with the normalized version to
        // the connection store; range checks on days and limit are left to the store.
        var kpis = await connectionStore.GetAnalyticsKpisAsync(days, NormalizeVersion(version));
        return new JsonResult(kpis, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Connections per day (for the analytics line chart).</summary>
    [HttpGet("analytics-chart")]
    public async Task<IActionResult> GetAnalyticsChart([FromQuery] int days = 30, [FromQuery] string? version = null)
    {
        var data = await connectionStore.GetAnalyticsChartAsync(days, NormalizeVersion(version));
        return new JsonResult(data, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Calls per RMI method (for the horizontal bar chart or doughnut).</summary>
    [HttpGet("method-breakdown")]
    public async Task<IActionResult> GetMethodBreakdown([FromQuery] int days = 30, [FromQuery] string? version = null)
    {
        var data = await connectionStore.GetMethodBreakdownAsync(days, NormalizeVersion(version));
        return new JsonResult(data, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Last X RMI calls for the audit table.</summary>
    [HttpGet("recent-calls")]
    public async Task<IActionResult> GetRecentCalls([FromQuery] int limit = 100, [FromQuery] string? version = null)
    {
        var data = await connectionStore.GetRecentCallsAsync(limit, NormalizeVersion(version));
        return new JsonResult(data, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Blank or missing versions become null, and others are trimmed, so " 2.1 " is passed on as
    /// "2.1".
    /// </summary>
    private static string? NormalizeVersion(string? version)
    {
        if (string.IsNullOrWhiteSpace(version))
        {
            return null;
        }

        var trimmed = version.Trim();
        return trimmed.Length == 0 ? null : trimmed;
    }

    /// <summary>Returns the URL of the Terminal 2.0 inside WebAppl (wizard at /beasweb) of an instance free for the current user.</summary>
    [HttpGet("terminal-url")]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetTerminalUrl([FromQuery] string? page, CancellationToken ct = default)
    {
        // Without a CompanyDB claim the action throws instead of leasing an instance.
        var companyDb = User.FindFirst("CompanyDB")?.Value
            ?? throw new UnauthorizedAccessException("No CompanyDB claim in current session.");

        // The lease is disposed when the action returns, so it is held only while the URL is
        // built, not while the browser uses the terminal.
        await using var lease = await processManager.AcquireInstanceAsync(companyDb, ct);
        var terminalUrl = ReplaceLocalhostWithRequestHost(lease.HttpClient.BaseAddress!);
        var url = terminalUrl + "/beasweb/terminal20?program_id=terminal20";
        if (!string.IsNullOrEmpty(page))
        {
            // The page value is escaped, so "A B" is sent as "A%20B".
            url += "&page=" + Uri.EscapeDataString(page);
        }

        return new JsonResult(new { url }, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Redirects to the Terminal 2.0 of an instance free for the current user. Supports <c>?page=NOME</c> to pre-fill the program type.</summary>
    [HttpGet("terminal")]
    [ProducesResponseType(StatusCodes.Status302Found)]
    public async Task<IActionResult> RedirectToTerminal([FromQuery] string? page, CancellationToken ct = default)
    {
        var companyDb = User.FindFirst("CompanyDB")?.Value
            ?? throw new UnauthorizedAccessException("No CompanyDB claim in current session.");

        // Works the same as GetTerminalUrl, but sends the browser the URL as a 302 redirect
        // instead of returning it as JSON.
        await using var lease = await processManager.AcquireInstanceAsync(companyDb, ct);
        var terminalUrl = ReplaceLocalhostWithRequestHost(lease.HttpClient.BaseAddress!);
        var url = terminalUrl + "/beasweb/terminal20?program_id=terminal20";
        if (!string.IsNullOrEmpty(page))
        {
            url += "&page=" + Uri.EscapeDataString(page);
        }

        return Redirect(url);
    }

    private string ReplaceLocalhostWithRequestHost(Uri baseAddress)
    {
        var returnHost = Request.Host.Host;
        var builder = new UriBuilder(baseAddress) { Host = returnHost };
        return builder.Uri.ToString().TrimEnd('/');
    }

}
