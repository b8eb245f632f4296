/*
 * Records client page views and serves read-only usage statistics, plus an on-demand sync trigger.
 * The tracking endpoint builds a PageViewDto from the request body and the caller's claims and
 * hands it to the analytics repository. Each query endpoint passes its day window, row limit and
 * optional version filter, normalized by NormalizeVersion, to the same repository, and returns the
 * result as PascalCase JSON. Only the sync endpoint uses the orchestrator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaVex.Controllers.System;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Http;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Implementations.Views.Analytics;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.Analytics
{
    /// <summary>
    /// Controller para sistema de analytics e tracking de páginas
    /// </summary>
    [Route("api/views/analytics")]
    [Tags("Analytics")]
    public class AnalyticsViewController : BaseViewController
    {
        /// <summary>
        /// Serves both the single write path, RecordPageViewAsync, and every read query in this
        /// controller.
        /// </summary>
        private readonly IAnalyticsRepository analyticsService;
        /// <summary>
        /// Used only by SyncNow.
        /// </summary>
        private readonly AnalyticsSyncOrchestrator syncOrchestrator;

        /// <summary>
        /// Both dependencies come from dependency injection, and the controller holds no other
        /// state, so requests do not share anything through it.
        /// </summary>
        public AnalyticsViewController(IAnalyticsRepository analyticsService, AnalyticsSyncOrchestrator syncOrchestrator)
        {
            this.analyticsService = analyticsService;
            this.syncOrchestrator = syncOrchestrator;
        }

        /// <summary>
        /// Registra uma visualização de página
        /// </summary>
        [HttpPost("track-pageview")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        public async Task<IActionResult> TrackPageView([FromBody] TrackPageViewRequest request)
        {
            // Obter código do usuário se autenticado
            var userCode = User.FindFirst("UserCode")?.Value ?? "";

            // A version sent in the body wins and is trimmed. A null, empty or whitespace-only
            // value falls back to the version that AppVersion.FromRequest derives from the current
            // HTTP request.
            var version = !string.IsNullOrWhiteSpace(request.Version)
                ? request.Version.Trim()
                : AppVersion.FromRequest(HttpContext);
            // Caps the stored version at 50 characters. For example, a 60-character value keeps
            // only its first 50, while shorter values pass unchanged.
            if (version.Length > 50) version = version.Substring(0, 50);

            // Null text fields become empty strings, so the DTO carries no nulls for them.
            // Duration is copied as sent, with no range check here. The user code is blank when
            // the caller's claims have no UserCode, and the view is still recorded.
            var dto = new PageViewDto
            {
                UserCode = userCode,
                PagePath = request.PagePath ?? "",
                PageTitle = request.PageTitle ?? "",
                Duration = request.Duration,
                Version = version,
                VisitId = request.VisitId ?? "",
                Route = request.Route ?? ""
            };

            // The write is awaited before responding, so a repository failure surfaces on this
            // request.
            await analyticsService.RecordPageViewAsync(dto);

            // Answers 204 with no body, so the client learns nothing about the stored row.
            return NoContent();
        }

        /// <summary>
        /// Busca KPIs principais
        /// </summary>
        [HttpGet("kpis")]
        [RequirePermission("usage-analytics", AccessLevel.Read)]
        [ProducesResponseType(typeof(AnalyticsKpiDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetKpis([FromQuery] int days = 30, [FromQuery] string? version = null)
        {
            // A blank or whitespace version becomes null. A request with ?version=%20 therefore
            // reaches the repository the same way as one with no version parameter.
            var normalizedVersion = NormalizeVersion(version);
            // days arrives unvalidated, so zero or negative values reach the repository unchanged.
            var kpis = await analyticsService.GetKpisAsync(days, normalizedVersion);
            return new JsonResult(kpis, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Busca gráfico de page views ao longo do tempo
        /// </summary>
        [HttpGet("pageviews-chart")]
        [RequirePermission("usage-analytics", AccessLevel.Read)]
        [ProducesResponseType(typeof(List<AnalyticsChartPointDto>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetPageViewsChart([FromQuery] int days = 30, [FromQuery] string? version = null)
        {
            var chart = await analyticsService.GetPageViewsOverTimeAsync(days, NormalizeVersion(version));
            return new JsonResult(chart, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Busca gráfico de API calls ao longo do tempo
        /// </summary>
        [HttpGet("apicalls-chart")]
        [RequirePermission("usage-analytics", AccessLevel.Read)]
        [ProducesResponseType(typeof(List<AnalyticsChartPointDto>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetApiCallsChart([FromQuery] int days = 30, [FromQuery] string? version = null)
        {
            var chart = await analyticsService.GetApiCallsOverTimeAsync(days, NormalizeVersion(version));
            return new JsonResult(chart, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Top páginas mais visualizadas
        /// </summary>
        [HttpGet("top-pages")]
        [RequirePermission("usage-analytics", AccessLevel.Read)]
        [ProducesResponseType(typeof(List<TopPageDto>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetTopPages([FromQuery] int days = 30, [FromQuery] int limit = 20, [FromQuery] string? version = null)
        {
            // limit defaults to 20 and, like days, is passed on without clamping.
            var topPages = await analyticsService.GetTopPagesAsync(days, limit, NormalizeVersion(version));
            return new JsonResult(topPages, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Recursos (entity sets) mais acedidos pelas chamadas às APIs.
        /// </summary>
        [HttpGet("top-entities")]
        [RequirePermission("usage-analytics", AccessLevel.Read)]
        [ProducesResponseType(typeof(List<TopEntityDto>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetTopEntities([FromQuery] int days = 30, [FromQuery] int limit = 20, [FromQuery] string? version = null)
        {
            // Ranks the entity sets hit by API calls rather than client page views, with the same
            // days, limit and version inputs as the page ranking.
            var topEntities = await analyticsService.GetTopEntitiesAsync(days, limit, NormalizeVersion(version));
            return new JsonResult(topEntities, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Usuários mais ativos
        /// </summary>
        [HttpGet("top-users")]
        [RequirePermission("usage-analytics", AccessLevel.Read)]
        [ProducesResponseType(typeof(List<TopUserDto>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetTopUsers([FromQuery] int days = 30, [FromQuery] int limit = 20, [FromQuery] string? version = null)
        {
            var topUsers = await analyticsService.GetTopUsersAsync(days, limit, NormalizeVersion(version));
            return new JsonResult(topUsers, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Breakdown de operações CRUD
        /// </summary>
        [HttpGet("crud-breakdown")]
        [RequirePermission("usage-analytics", AccessLevel.Read)]
        [ProducesResponseType(typeof(List<CrudBreakdownDto>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetCrudBreakdown([FromQuery] int days = 30, [FromQuery] string? version = null)
        {
            // Accepts no limit, so the breakdown comes back exactly as the repository builds it.
            var breakdown = await analyticsService.GetCrudBreakdownAsync(days, NormalizeVersion(version));
            return new JsonResult(breakdown, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// API calls mais recentes (histórico)
        /// </summary>
        [HttpGet("recent-apicalls")]
        [RequirePermission("usage-analytics", AccessLevel.Read)]
        [ProducesResponseType(typeof(List<ApiCallDto>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetRecentApiCalls([FromQuery] int limit = 100, [FromQuery] string? version = null)
        {
            // The recent-history lists have no day window. Only limit, which defaults to 100, and
            // the optional version bound the result.
            var calls = await analyticsService.GetRecentApiCallsAsync(limit, NormalizeVersion(version));
            return new JsonResult(calls, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Page views mais recentes (histórico)
        /// </summary>
        [HttpGet("recent-pageviews")]
        [RequirePermission("usage-analytics", AccessLevel.Read)]
        [ProducesResponseType(typeof(List<PageViewDto>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetRecentPageViews([FromQuery] int limit = 100, [FromQuery] string? version = null)
        {
            var views = await analyticsService.GetRecentPageViewsAsync(limit, NormalizeVersion(version));
            return new JsonResult(views, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Lista todas as versões disponíveis para filtro
        /// </summary>
        [HttpGet("versions")]
        [RequirePermission("usage-analytics", AccessLevel.Read)]
        [ProducesResponseType(typeof(List<string>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetVersions()
        {
            // Unlike every other read here, this takes no days, limit or version parameter.
            var versions = await analyticsService.GetAvailableVersionsAsync();
            return new JsonResult(versions, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Dispara uma sincronização imediata. Pode responder 409
        /// se já houver uma execução em curso.
        /// </summary>
        [HttpPost("sync-now")]
        [RequirePermission("usage-analytics", AccessLevel.Read)]
        [ProducesResponseType(typeof(AnalyticsSyncResultDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<IActionResult> SyncNow()
        {
            // CancellationToken.None means a client that disconnects does not cancel the sync. The
            // endpoint needs only Read access on usage-analytics, the same level as the queries.
            var result = await syncOrchestrator.SyncNowAsync(CancellationToken.None);
            // The method sets no status code, so any result the orchestrator returns is sent as
            // 200.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Turns an optional query value into either a trimmed string or null. For example, "
        /// 2026.1.0.0 " becomes "2026.1.0.0", while null, "" and "   " all become null.
        /// </summary>
        private static string? NormalizeVersion(string? version)
        {
            if (string.IsNullOrWhiteSpace(version)) return null;
            var trimmed = version.Trim();
            return trimmed.Length == 0 ? null : trimmed;
        }
    }

    /// <summary>
    /// Request para tracking de page view
    /// </summary>
    public class TrackPageViewRequest
    {
        /// <summary>
        /// Caminho da página (ex: /contacts/edit/1)
        /// </summary>
        public string? PagePath { get; set; }

        /// <summary>
        /// Título da página
        /// </summary>
        public string? PageTitle { get; set; }

        /// <summary>
        /// Tempo na página em milissegundos
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Versão da aplicação (ex: 2026.1.0.0) - opcional
        /// </summary>
        public string? Version { get; set; }

        /// <summary>
        /// Identificador da sessão de visita
        /// </summary>
        public string? VisitId { get; set; }

        /// <summary>
        /// Rota pai na SPA (ex: /contacts)
        /// </summary>
        public string? Route { get; set; }
    }
}
