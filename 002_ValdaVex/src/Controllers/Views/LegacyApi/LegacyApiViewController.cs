using System.Security.Claims;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Data;
using BeasBusiness.Models.LegacyApi;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.LegacyApi;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace ValdaVex.Controllers.Views.LegacyApi;

/// <summary>
/// Every endpoint here is under api/views/legacy-api, and each one checks its permissions itself,
/// so a new action added without a permission attribute or check is reachable by any caller that
/// passes the base controller.
/// </summary>
[Route("api/views/legacy-api")]
[Tags("Legacy API")]
public class LegacyApiViewController : BaseViewController
{
    private readonly LegacyApiProcessManager processManager;
    private readonly BeasDbContext beasContext;
    private readonly LegacyApiConnectionStore connectionStore;
    private readonly LegacyApiSettings legacyApiSettings;

    // Permission keys under this prefix grant access to the Delphi-terminal
    // redirect endpoints.
    private const string TerminalPermissionPrefix = "terminal.";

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

    // ------------------------------------------------------------------
    // Management endpoints
    // ------------------------------------------------------------------

    /// <summary>
    /// Reports on the host environment the Legacy API depends on.
    /// Admin diagnostic.
    /// </summary>
    [HttpGet("environment")]
    [RequirePermission("admin.configuration", AccessLevel.View)]
    [ProducesResponseType(typeof(LegacyApiEnvironmentDto), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetEnvironment()
    {
        // Inspect is run on a thread-pool thread so the request thread is not held while the host
        // environment is checked.
        var dto = await Task.Run(() => LegacyApiEnvironmentDiagnostics.Inspect(legacyApiSettings));
        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Returns pool metrics and one entry per running instance.</summary>
    [HttpGet("status")]
    [RequirePermission("sessions", AccessLevel.View)]
    [ProducesResponseType(typeof(LegacyApiStatusDto), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetStatus()
    {
        // Pool metrics are scoped to the caller's CompanyDB, but TotalToday below counts
        // connections of every company.
        var status = processManager.GetStatus(CurrentCompanyDB());
        // Local midnight, so "today" follows the server's clock and time zone.
        var today = DateTime.Today;
        status.TotalToday = await beasContext.LegacyApiConnections
            .AsNoTracking()
            .CountAsync(c => c.CreatedAt >= today);
        return new JsonResult(status, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Force-kills the instance on the specified port.</summary>
    [HttpPost("{port}/kill")]
    [RequirePermission("sessions", AccessLevel.View)]
    [RequirePermission("admin.configuration", AccessLevel.Edit)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> KillInstance([FromRoute] int port)
    {
        // Both permissions are needed, view on sessions and edit on admin.configuration; the 404
        // response depends on what KillInstance does for an unknown port.
        await processManager.KillInstance(port, CurrentCompanyDB());
        return NoContent();
    }

    /// <summary>Last 200 connections ordered by creation date descending.</summary>
    [HttpGet("history")]
    [RequirePermission("sessions", AccessLevel.View)]
    [ProducesResponseType(typeof(List<LegacyApiConnectionDto>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetHistory()
    {
        // The order is applied before Take so the 200 rows are the newest ones, not an arbitrary
        // 200.
        var rows = await beasContext.LegacyApiConnections
            .AsNoTracking()
            .OrderByDescending(c => c.CreatedAt)
            .Take(200)
            .ToListAsync();

        // Flags are stored as "Y" strings, so any other value, null included, maps to false; null
        // text fields become empty strings.
        var dto = rows.Select(c => new LegacyApiConnectionDto
        {
            Id               = c.Id,
            Port             = c.Port,
            CompanyDB        = (c.CompanyDB ?? "").Trim(),
            IsExternal       = c.IsExternal == "Y",
            IsActive         = c.IsActive  == "Y",
            CreatedAt        = c.CreatedAt,
            LastActivityAt   = c.LastActivityAt,
            EndedAt          = c.EndedAt,
            EndReason        = (c.EndReason ?? "").Trim(),
            TotalRequests    = c.TotalRequests,
        }).ToList();

        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Returns one data point per calendar day for the last N days.
    /// Each point represents the number of connections that were still active on that day.
    /// </summary>
    [HttpGet("chart")]
    [RequirePermission("sessions", AccessLevel.View)]
    [ProducesResponseType(typeof(List<LegacyApiConnectionChartPointDto>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetChart([FromQuery] int days = 30)
    {
        var today = DateTime.Today;
        // With days = 30 the range runs from 30 days ago through today, which gives 31 points
        // because the loop bound below is inclusive.
        var from = today.AddDays(-days);

        // Every connection that has a creation date is loaded into memory, with no date filter,
        // and the per-day counting runs on the client.
        var rows = await beasContext.LegacyApiConnections
            .AsNoTracking()
            .Where(c => c.CreatedAt != null)
            .Select(c => new { Created = c.CreatedAt!.Value, c.IsActive, c.EndedAt })
            .ToListAsync();

        var points = new List<LegacyApiConnectionChartPointDto>();
        // If days is negative, the loop body never runs and the result is an empty list.
        for (var i = 0; i <= days; i++)
        {
            var date = from.AddDays(i);
            // A connection counts on a day when it was created on or before that day and was
            // either still active or ended on or after it. For example, a connection created on
            // the 1st and ended on the 3rd counts on the 1st, 2nd and 3rd.
            var count = rows.Count(c =>
                c.Created.Date <= date &&
                (c.IsActive == "Y" || (c.EndedAt.HasValue && c.EndedAt.Value.Date >= date)));
            points.Add(new LegacyApiConnectionChartPointDto
            {
                Date = date.ToString("yyyy-MM-dd"),
                Count = count
            });
        }

        return new JsonResult(points, RenrizaJsonOptions.PascalCase);
    }

    // ------------------------------------------------------------------
    // Analytics endpoints
    // ------------------------------------------------------------------

    /// <summary>
    /// KPIs of the Legacy API in a period.
    /// An absent/empty <paramref name="version"/> includes every version
    /// (the global view).
    /// </summary>
    [HttpGet("analytics-kpis")]
    [RequirePermission("usage-analytics", AccessLevel.View)]
    public async Task<IActionResult> GetAnalyticsKpis(
        [FromQuery] int days = 30, [FromQuery] string? version = null)
    {
        // The days value is passed to the store without a range check.
        var dto = await connectionStore.GetAnalyticsKpisAsync(days, NormalizeVersion(version));
        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// One data point per calendar day for the last N days.
    /// <paramref name="version"/> as in <see cref="GetAnalyticsKpis"/>.
    /// </summary>
    [HttpGet("analytics-chart")]
    [RequirePermission("usage-analytics", AccessLevel.View)]
    public async Task<IActionResult> GetAnalyticsChart(
        [FromQuery] int days = 30, [FromQuery] string? version = null)
    {
        var points = await connectionStore.GetAnalyticsChartAsync(days, NormalizeVersion(version));
        return new JsonResult(points, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Usage per API method in a period. <paramref name="version"/> as in
    /// <see cref="GetAnalyticsKpis"/>.
    /// </summary>
    [HttpGet("method-breakdown")]
    [RequirePermission("usage-analytics", AccessLevel.View)]
    public async Task<IActionResult> GetMethodBreakdown(
        [FromQuery] int days = 30, [FromQuery] string? version = null)
    {
        var rows = await connectionStore.GetMethodBreakdownAsync(days, NormalizeVersion(version));
        return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// The most recent calls. <paramref name="version"/> as in
    /// <see cref="GetAnalyticsKpis"/>.
    /// </summary>
    [HttpGet("recent-calls")]
    [RequirePermission("usage-analytics", AccessLevel.View)]
    public async Task<IActionResult> GetRecentCalls(
        [FromQuery] int limit = 100, [FromQuery] string? version = null)
    {
        var rows = await connectionStore.GetRecentCallsAsync(limit, NormalizeVersion(version));
        return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Blank or whitespace-only filters are treated as "no filter" so a
    /// cleared dropdown/input never turns into <c>Contains("")</c>.
    /// </summary>
    private static string? NormalizeVersion(string? version) =>
        string.IsNullOrWhiteSpace(version) ? null : version.Trim();

    // ------------------------------------------------------------------
    // Delphi terminal (OpenTerminal) endpoints
    // ------------------------------------------------------------------

    /// <summary>
    /// Obtains the URL to the Delphi terminal (terminal20/terminal20.htm).
    /// Returns object:
    /// { "url": "https://pc-xxx/beasweb/terminal20?program_id=terminal20&amp;page=xxx" }
    /// The "page" parameter is optional.
    /// </summary>
    [HttpGet("terminal-url")]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetTerminalUrl([FromQuery] string? page, CancellationToken ct = default)
    {
        // This is checked by hand rather than through an attribute, because access is granted by
        // any permission key that starts with the prefix.
        if (!User.HasAnyPermissionUnder(TerminalPermissionPrefix))
            return StatusCode(StatusCodes.Status403Forbidden);

        var companyDB = User.FindFirst("CompanyDB")?.Value
            ?? throw new UnauthorizedAccessException("No CompanyDB claim in current session.");

        // Delphi requires a specific instance (it cannot switch CompanyDB without restarting)
        var lease = await processManager.AcquireInstanceAsync(companyDB, ct);
        // The lease is disposed as soon as the URL is built, so the caller receives a URL for the
        // instance but does not hold the lease afterwards.
        await using (lease)
        {
            // The instance reports a localhost base address, so the host is swapped for the one
            // the browser used while the port stays the instance's.
            var localBaseUrl = ReplaceLocalhostWithRequestHost(lease.HttpClient.BaseAddress!);
            var terminalPath = "/beasweb/terminal20?program_id=terminal20";
            // The page value is escaped so it cannot add query parameters of its own.
            if (!string.IsNullOrEmpty(page))
                terminalPath += $"&page={Uri.EscapeDataString(page)}";

            return new JsonResult(new { url = $"{localBaseUrl}{terminalPath}" }, RenrizaJsonOptions.PascalCase);
        }
    }

    /// <summary>
    /// Obtains the URL to the Delphi terminal (terminal20/terminal20.htm)
    /// and redirects with HTTP 302.
    /// The "page" parameter is optional.
    /// </summary>
    [HttpGet("terminal")]
    [ProducesResponseType(StatusCodes.Status302Found)]
    public async Task<IActionResult> RedirectToTerminal([FromQuery] string? page, CancellationToken ct = default)
    {
        if (!User.HasAnyPermissionUnder(TerminalPermissionPrefix))
            return StatusCode(StatusCodes.Status403Forbidden);

        var companyDB = User.FindFirst("CompanyDB")?.Value
            ?? throw new UnauthorizedAccessException("No CompanyDB claim in current session.");

        // This follows the same steps as GetTerminalUrl; any change to the URL should be made in
        // both methods.
        var lease = await processManager.AcquireInstanceAsync(companyDB, ct);
        await using (lease)
        {
            var localBaseUrl = ReplaceLocalhostWithRequestHost(lease.HttpClient.BaseAddress!);
            var terminalPath = "/beasweb/terminal20?program_id=terminal20";
            if (!string.IsNullOrEmpty(page))
                terminalPath += $"&page={Uri.EscapeDataString(page)}";

            return Redirect($"{localBaseUrl}{terminalPath}");
        }
    }

    /// <summary>
    /// Replaces the host in the instance BaseAddress with the Host from
    /// the current request, removing the trailing slash.
    /// </summary>
    private string ReplaceLocalhostWithRequestHost(Uri baseAddress)
    {
        // Only the host name is taken, because the port has to stay the instance's port and not
        // the port of this server.
        var requestHost = Request.Host.Host; // FQDN without port
        var builder = new UriBuilder(baseAddress) { Host = requestHost };
        // The trailing slash is trimmed so that joining it with the path, which starts with "/",
        // does not produce "//".
        return builder.Uri.ToString().TrimEnd('/');
    }

    /// <summary>
    /// Throws rather than falling back to a default company, so data is never scoped to the wrong
    /// database.
    /// </summary>
    private string CurrentCompanyDB() =>
        User.FindFirst("CompanyDB")?.Value ??
        throw new UnauthorizedAccessException("Authenticated request without a CompanyDB claim.");
}
