using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.Analytics;

/// <summary>
/// The admin view over usage analytics: KPIs, series, breakdowns and recent activity,
/// plus the endpoint that records page views.
/// </summary>
[Route("api/views/analytics")]
[Tags("Analytics")]
public class AnalyticsViewController : BaseViewController
{
    private readonly IAnalyticsRepository analyticsService;

    public AnalyticsViewController(IAnalyticsRepository analyticsService)
    {
        this.analyticsService = analyticsService;
    }

    /// <summary>
    /// Records a page view for the current user and returns no body.
    /// </summary>
    [HttpPost("track-pageview")]
    [ProducesResponseType(204)]
    public async Task<IActionResult> TrackPageView([FromBody] TrackPageViewRequest request)
    {
        // Page views are tracked without a permission check, and a missing UserCode claim is
        // stored as an empty string rather than rejected.
        var userCode = User.FindFirst("UserCode")?.Value ?? "";

        // An explicit body value wins; otherwise the version is taken from the request.
        var version = string.IsNullOrWhiteSpace(request.Version)
            ? AppVersion.FromRequest(HttpContext)
            : request.Version.Trim();
        // The version is cut to at most 50 characters, so a 60-character value keeps its first 50
        // and an oversized body or request value cannot exceed that length.
        if (version.Length > 50)
            version = version.Substring(0, 50);

        // Missing path, title and visit id are stored as empty strings, so the repository never
        // receives null for them.
        await this.analyticsService.RecordPageViewAsync(new BeasBusiness.Models.Analytics.PageViewDto
        {
            UserCode = userCode,
            PagePath = request.PagePath ?? "",
            PageTitle = request.PageTitle ?? "",
            Duration = request.Duration,
            Version = version,
            VisitId = request.VisitId ?? ""
        });

        // The client gets no record back, only 204.
        return NoContent();
    }

    /// <summary>
    /// Normalizes the optional version filter every endpoint below accepts: a blank value
    /// means no version filter.
    /// </summary>
    private static string NormalizeVersion(string version)
        => string.IsNullOrWhiteSpace(version) ? null : version.Trim();

    /// <summary>
    /// Dashboard KPIs for the given window. An optional <c>version</c> scopes the whole
    /// window to one application version.
    /// </summary>
    [HttpGet("kpis")]
    [RequirePermission("usage-analytics", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Analytics.AnalyticsKpiDto), 200)]
    public async Task<IActionResult> GetKpis([FromQuery] int days = 30, [FromQuery] string version = null)
    {
        // The days value is passed through unchecked; zero, negative or very large windows are
        // left to the repository.
        var result = await this.analyticsService.GetKpisAsync(days, NormalizeVersion(version));
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Page views over time for the given window (optionally per version).</summary>
    [HttpGet("pageviews-chart")]
    [RequirePermission("usage-analytics", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Analytics.AnalyticsChartPointDto>), 200)]
    public async Task<IActionResult> GetPageViewsChart([FromQuery] int days = 30, [FromQuery] string version = null)
    {
        // A blank or whitespace version becomes null so it means all versions, and a padded one
        // like " 2.1 " matches as "2.1".
        var result = await this.analyticsService.GetPageViewsOverTimeAsync(days, NormalizeVersion(version));
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>API calls over time for the given window (optionally per version).</summary>
    [HttpGet("apicalls-chart")]
    [RequirePermission("usage-analytics", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Analytics.AnalyticsChartPointDto>), 200)]
    public async Task<IActionResult> GetApiCallsChart([FromQuery] int days = 30, [FromQuery] string version = null)
    {
        var result = await this.analyticsService.GetApiCallsOverTimeAsync(days, NormalizeVersion(version));
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Most-viewed pages for the window (optionally per version).</summary>
    [HttpGet("top-pages")]
    [RequirePermission("usage-analytics", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Analytics.TopPageDto>), 200)]
    public async Task<IActionResult> GetTopPages([FromQuery] int days = 30, [FromQuery] int limit = 20, [FromQuery] string version = null)
    {
        // Limit, like days, is passed through unchecked, with 20 rows when the query omits it.
        var result = await this.analyticsService.GetTopPagesAsync(days, limit, NormalizeVersion(version));
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Most-used entities for the window (optionally per version).</summary>
    [HttpGet("top-entities")]
    [RequirePermission("usage-analytics", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Analytics.TopEntityDto>), 200)]
    public async Task<IActionResult> GetTopEntities([FromQuery] int days = 30, [FromQuery] int limit = 20, [FromQuery] string version = null)
    {
        var result = await this.analyticsService.GetTopEntitiesAsync(days, limit, NormalizeVersion(version));
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Most-active users for the window (optionally per version).</summary>
    [HttpGet("top-users")]
    [RequirePermission("usage-analytics", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Analytics.TopUserDto>), 200)]
    public async Task<IActionResult> GetTopUsers([FromQuery] int days = 30, [FromQuery] int limit = 20, [FromQuery] string version = null)
    {
        var result = await this.analyticsService.GetTopUsersAsync(days, limit, NormalizeVersion(version));
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>API calls grouped by HTTP method for the window (optionally per version).</summary>
    [HttpGet("crud-breakdown")]
    [RequirePermission("usage-analytics", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Analytics.CrudBreakdownDto>), 200)]
    public async Task<IActionResult> GetCrudBreakdown([FromQuery] int days = 30, [FromQuery] string version = null)
    {
        var result = await this.analyticsService.GetCrudBreakdownAsync(days, NormalizeVersion(version));
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Most recent API calls.</summary>
    [HttpGet("recent-apicalls")]
    [RequirePermission("usage-analytics", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Analytics.ApiCallDto>), 200)]
    public async Task<IActionResult> GetRecentApiCalls([FromQuery] int limit = 100, [FromQuery] string version = null)
    {
        // Recent lists take no days window; only the limit, 100 by default, bounds them.
        var result = await this.analyticsService.GetRecentApiCallsAsync(limit, NormalizeVersion(version));
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Most recent page views.</summary>
    [HttpGet("recent-pageviews")]
    [RequirePermission("usage-analytics", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Analytics.PageViewDto>), 200)]
    public async Task<IActionResult> GetRecentPageViews([FromQuery] int limit = 100, [FromQuery] string version = null)
    {
        var result = await this.analyticsService.GetRecentPageViewsAsync(limit, NormalizeVersion(version));
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Distinct application versions observed in the collected analytics.
    /// </summary>
    [HttpGet("versions")]
    [RequirePermission("usage-analytics", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<string>), 200)]
    public async Task<IActionResult> GetVersions()
    {
        // This list is not filtered by version, so it can feed the version picker used by the
        // other endpoints.
        var result = await this.analyticsService.GetAvailableVersionsAsync();
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}

/// <summary>
/// Request payload for tracking a page view
/// </summary>
public class TrackPageViewRequest
{
    /// <summary>
    /// The page path (e.g., "/crm/business-partners")
    /// </summary>
    public string PagePath { get; set; }
    
    /// <summary>
    /// The page title
    /// </summary>
    public string PageTitle { get; set; }
    
    /// <summary>
    /// Duration in seconds that the user spent on the page (0 if unknown/not tracked)
    /// </summary>
    public int Duration { get; set; } = 0;
    
    /// <summary>
    /// Application version (optional)
    /// </summary>
    public string Version { get; set; }
    
    /// <summary>
    /// Visit identifier grouping every page view of one browsing visit (nullable)
    /// </summary>
    public string VisitId { get; set; }
}
