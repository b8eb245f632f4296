/*
 * Serves the planning pool for a day horizon and create, read, update and delete endpoints for its
 * saved scenarios, each a thin pass-through to one of two injected repositories. The scenario
 * actions identify the caller through CurrentUser. All of them except delete also pass a share
 * flag from CanShare, and both values are derived from the request's claims on every call. Read
 * access to planning-pool at class level is the only attribute guard here, so per-scenario rules
 * sit behind the repository calls that receive the user and the flag.
 */
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.PlanningPool
{
    using global::System.Security.Claims;
    using ValdaVex.Infrastructure.Authorization;
    using BeasBusiness.Models.Permission;
    using BeasBusiness.Models.PlanningPoolScenario;
    using BeasBusiness.Models.Views.PlanningPool;
    using BeasBusiness.Services.Repositories.Views;
    using Microsoft.AspNetCore.Http;

    [Route("api/views/planning-pool")]
    [Tags("Planning Pool")]
    [ValdaVex.Infrastructure.Authorization.RequirePermission("planning-pool", BeasBusiness.Models.Permission.AccessLevel.R)]
    public class PlanningPoolController : BaseViewController
    {
        private readonly IPlanningPoolRepository planningPoolService;
        private readonly IPlanningPoolScenariosRepository scenariosService;

        public PlanningPoolController(IPlanningPoolRepository planningPoolService, IPlanningPoolScenariosRepository scenariosService)
        {
            this.planningPoolService = planningPoolService;
            this.scenariosService = scenariosService;
        }

        // Planning horizon in days, 28 by default.
        [HttpGet]
        [ProducesResponseType(typeof(PlanningPoolDto), 200)]
        public async Task<ActionResult<PlanningPoolDto>> Get([FromQuery] int horizonDays = 28, CancellationToken cancellationToken = default)
        {
            // The horizon is forwarded as given with no range check, so a zero or negative value
            // reaches the repository unchanged.
            var result = await planningPoolService.GetPoolAsync(horizonDays, cancellationToken);
            return Ok(result);
        }

        // ---------------------------------------------------------------------
        // Saved views (scenarios). The requesting username comes from the JWT
        // claim; the share permission is read from the caller's claims.
        // ---------------------------------------------------------------------

        // GET /api/views/planning-pool/scenarios
        [HttpGet("scenarios")]
        [ProducesResponseType(typeof(IReadOnlyList<PlanningPoolScenarioDto>), 200)]
        public async Task<ActionResult<IReadOnlyList<PlanningPoolScenarioDto>>> GetScenarios(CancellationToken cancellationToken)
        {
            var list = await scenariosService.ListAsync(CurrentUser(), CanShare(), cancellationToken);
            return Ok(list);
        }

        // POST /api/views/planning-pool/scenarios — create.
        [HttpPost("scenarios")]
        [ProducesResponseType(typeof(PlanningPoolScenarioDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        public async Task<ActionResult<PlanningPoolScenarioDto>> CreateScenario([FromBody] PlanningPoolScenarioWriteDto body, CancellationToken cancellationToken)
        {
            var r = await scenariosService.CreateAsync(body, CurrentUser(), CanShare(), cancellationToken);
            return Ok(r);
        }

        // PUT /api/views/planning-pool/scenarios/{id} — update.
        [HttpPut("scenarios/{id}")]
        [ProducesResponseType(typeof(PlanningPoolScenarioDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<PlanningPoolScenarioDto>> UpdateScenario([FromRoute] string id, [FromBody] PlanningPoolScenarioWriteDto body, CancellationToken cancellationToken)
        {
            var r = await scenariosService.UpdateAsync(id, body, CurrentUser(), CanShare(), cancellationToken);
            return Ok(r);
        }

        // DELETE /api/views/planning-pool/scenarios/{id}
        [HttpDelete("scenarios/{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> DeleteScenario([FromRoute] string id, CancellationToken cancellationToken)
        {
            // Unlike create and update, delete sends no share flag, only the requesting user.
            await scenariosService.DeleteAsync(id, CurrentUser(), cancellationToken);
            return NoContent();
        }

        // The JWT username claim. A missing claim falls back to "System".
        private string CurrentUser()
        {
            return User.FindFirst("UserCode")?.Value ?? "System";
        }

        // Superusers always share; otherwise the per-screen level claim must
        // satisfy RW.
        private bool CanShare()
        {
            // HasClaim compares the value ordinally, so only the exact string "true" grants
            // sharing; a value of "True" falls through to the level check.
            if (User.HasClaim("IsSuperuser", "true"))
            {
                return true;
            }
            // The level is read only from this screen's own permission claim, so rights granted
            // for other screens have no effect on sharing here.
            var level = AccessLevelExtensions.ParseCode(User.FindFirst("Perm:planning-pool")?.Value);
            return level.Satisfies(AccessLevel.RW);
        }
    }
}
