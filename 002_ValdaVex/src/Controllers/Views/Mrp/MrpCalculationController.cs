/*
 * Exposes three MRP scenario endpoints that hand straight off to the injected calculation
 * repository: a preflight read, a calculation start and a per-user data-check opt-out. Every
 * action passes the caller from GetCurrentUser along with the cancellation token. The two actions
 * that return a result serialize it through the PascalCase JSON options rather than the default
 * formatter. The class-level mrp-scenarios R check applies to all three actions, and starting a
 * calculation or opting out also demands mrp-calculate RW.
 */
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.Mrp
{
    using BeasBusiness.Models.MrpCalculation;
    using BeasBusiness.Services.Repositories.Views;

    /// <summary>
    /// MRP calculation kickoff: preflight, calculate and the data-check opt-out.
    /// Starting a calculation requires "mrp-calculate" RW.
    /// </summary>
    [ApiController]
    [Route("api/renriza/MrpScenarios")]
    [Tags("MRP Scenarios")]
    [ValdaVex.Infrastructure.Authorization.RequirePermission("mrp-scenarios", BeasBusiness.Models.Permission.AccessLevel.R)]
    public class MrpCalculationController : BaseODataController
    {
        private readonly IMrpCalculationRepository mrpCalculationService;

        public MrpCalculationController(IMrpCalculationRepository mrpCalculationService)
        {
            this.mrpCalculationService = mrpCalculationService;
        }

        [HttpGet("{key}/calculate/preflight")]
        [ProducesResponseType(typeof(MrpCalculationPreflightDto), 200)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> GetPreflight([FromRoute] int key, CancellationToken ct)
        {
            var r = await mrpCalculationService.PreflightAsync(key, GetCurrentUser(), ct);
            return new JsonResult(r, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("{key}/calculate")]
        [ValdaVex.Infrastructure.Authorization.RequirePermission("mrp-calculate", BeasBusiness.Models.Permission.AccessLevel.RW)]
        [ProducesResponseType(typeof(BeasBusiness.Models.MrpScenario.MrpScenarioDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        [ProducesResponseType(503)]
        public async Task<IActionResult> Calculate([FromRoute] int key, [FromQuery] bool force, CancellationToken ct)
        {
            // A missing force query value binds to false, so a plain POST starts the calculation
            // without forcing.
            var r = await mrpCalculationService.StartAsync(key, force, GetCurrentUser(), ct);
            return new JsonResult(r, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }

        [HttpPut("calculate/data-check-opt-out")]
        [ValdaVex.Infrastructure.Authorization.RequirePermission("mrp-calculate", BeasBusiness.Models.Permission.AccessLevel.RW)]
        [ProducesResponseType(204)]
        public async Task<IActionResult> OptOutDataCheck(CancellationToken ct)
        {
            // This route takes no scenario key, so the opt-out is recorded against the current
            // user alone. The method answers 204 with no body once the repository call completes.
            await mrpCalculationService.OptOutDataCheckAsync(GetCurrentUser(), ct);
            return NoContent();
        }
    }
}
