/*
 * Backs the sessions screen with four read endpoints and one revoke action over a single sessions
 * repository. The reads cover active sessions, history, header KPIs and a chart series. Each read
 * awaits one repository call and wraps the result in a JsonResult that uses the shared PascalCase
 * options instead of the default formatter settings. The class-level READ permission on "sessions"
 * applies to every action, and revoke adds its own requirement on "admin.users".
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Session;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.Sessions;

/// <summary>
/// Every action requires READ on "sessions"; revoke also requires RW on "admin.users".
/// </summary>
[Route("api/views/sessions")]
[Tags("Sessions")]
[RequirePermission("sessions", AccessLevel.READ)]
public class SessionsViewController : BaseViewController
{
    /// <summary>
    /// Single repository instance shared by all actions of this controller.
    /// </summary>
    private readonly ISessionsRepository sessionsService;

    public SessionsViewController(ISessionsRepository sessionsService)
    {
        this.sessionsService = sessionsService;
    }

    /// <summary>Sesiones activas, para la pestaña Active.</summary>
    [HttpGet("active")]
    [ProducesResponseType(typeof(List<SessionDto>), 200)]
    public async Task<IActionResult> GetActive()
    {
        var result = await sessionsService.GetActiveSessionsAsync();
        // Explicit JsonResult options keep the property names in PascalCase.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Historial de sesiones, para la pestaña History.</summary>
    [HttpGet("history")]
    [ProducesResponseType(typeof(List<SessionDto>), 200)]
    public async Task<IActionResult> GetHistory()
    {
        // The fixed value 200 is always sent, and clients cannot change it.
        var result = await sessionsService.GetSessionHistoryAsync(200);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Los KPI de la cabecera.</summary>
    [HttpGet("kpis")]
    [ProducesResponseType(typeof(SessionKpiDto), 200)]
    public async Task<IActionResult> GetKpis()
    {
        var result = await sessionsService.GetKpisAsync();
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Sesiones a lo largo del tiempo, para el gráfico.</summary>
    [HttpGet("chart")]
    [ProducesResponseType(typeof(List<SessionChartPointDto>), 200)]
    public async Task<IActionResult> GetChart([FromQuery] int days = 30)
    {
        // Days defaults to 30 when the query string omits it. No range check happens here, so 0 or
        // negative values reach the repository unchanged.
        var result = await sessionsService.GetSessionsOverTimeAsync(days);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Revoca una sesión.</summary>
    [HttpPost("{sessionId}/revoke")]
    [RequirePermission("admin.users", AccessLevel.RW)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Revoke([FromRoute] string sessionId, [FromBody] RevokeSessionRequest request)
    {
        // A missing body leaves request null, so the reason passed on is null.
        await sessionsService.RevokeAsync(sessionId, request?.Reason);
        // Replies with 204 once the repository call completes without throwing.
        return NoContent();
    }
}

/// <summary>
/// Body for the revoke action.
/// </summary>
public class RevokeSessionRequest
{
    /// <summary>
    /// Optional, and may be omitted.
    /// </summary>
    public string? Reason { get; set; }
}
