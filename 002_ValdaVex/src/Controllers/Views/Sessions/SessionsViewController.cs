using ValdaVex.Infrastructure.Authentication;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.Sessions
{
    [Route("api/views/sessions")]
    [Tags("Sessions")]
    [ValdaVex.Infrastructure.Authorization.RequirePermission("sessions", BeasBusiness.Models.Permission.AccessLevel.R)]
    public class SessionsViewController : BaseViewController
    {
        private readonly ISessionsRepository sessionsService;
        private readonly SessionRevocationCheck sessionRevocation;

        public SessionsViewController(ISessionsRepository sessionsService, SessionRevocationCheck sessionRevocation)
        {
            this.sessionsService = sessionsService;
            this.sessionRevocation = sessionRevocation;
        }

        [HttpGet("active")]
        [ProducesResponseType(typeof(List<BeasBusiness.Models.Session.SessionDto>), 200)]
        public async Task<IActionResult> GetActive()
        {
            var r = await sessionsService.GetActiveSessionsAsync();
            return new JsonResult(r, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("history")]
        [ProducesResponseType(typeof(List<BeasBusiness.Models.Session.SessionDto>), 200)]
        public async Task<IActionResult> GetHistory()
        {
            // History is capped at the latest 200 sessions per request.
            var r = await sessionsService.GetSessionHistoryAsync(200);
            return new JsonResult(r, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("kpis")]
        [ProducesResponseType(typeof(BeasBusiness.Models.Session.SessionKpiDto), 200)]
        public async Task<IActionResult> GetKpis()
        {
            var r = await sessionsService.GetKpisAsync();
            return new JsonResult(r, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("chart")]
        [ProducesResponseType(typeof(List<BeasBusiness.Models.Session.SessionChartPointDto>), 200)]
        public async Task<IActionResult> GetChart([FromQuery] int days = 30)
        {
            // days is passed through unchecked, so zero or a negative value reaches the repository
            // as given.
            var r = await sessionsService.GetSessionsOverTimeAsync(days);
            return new JsonResult(r, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Revokes a session with a forced logout, then drops the session's revocation entry.
        /// </summary>
        [HttpPost("{sessionId}/revoke")]
        [ValdaVex.Infrastructure.Authorization.RequirePermission("admin.users", BeasBusiness.Models.Permission.AccessLevel.RW)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Revoke([FromRoute] string sessionId, [FromBody] RevokeSessionRequest? request)
        {
            // The session is revoked with forceLogout set before its revocation entry is
            // forgotten.
            await sessionsService.RevokeAsync(sessionId, request?.Reason, forceLogout: true);

            // The company database comes from the caller's own "CompanyDB" claim. Without that
            // claim, an empty name is passed to Forget.
            var dbName = User.FindFirst("CompanyDB")?.Value ?? string.Empty;
            sessionRevocation.Forget(dbName, sessionId);

            return NoContent();
        }
    }

    public class RevokeSessionRequest
    {
        public string? Reason { get; set; }
    }
}
