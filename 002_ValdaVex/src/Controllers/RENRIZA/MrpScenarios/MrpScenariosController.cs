using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using ValdaVex.Infrastructure.Localization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.MrpScenarios
{
    /// <summary>
    /// Controller for managing MRP scenarios (filter/sort/expand profiles).
    /// </summary>
    [Route("api/renriza/MrpScenarios")]
    [Microsoft.AspNetCore.Http.Tags("MRP Scenarios")]
    [RequirePermission("mrp-scenarios", AccessLevel.Read)]
    public class MrpScenariosController : BaseODataController
    {
        /// <summary>
        /// Resource key for the localized text appended to a copied scenario's name.
        /// </summary>
        private const string CopySuffixKey = "MRP_SCENARIO.COPY_SUFFIX";

        private readonly IMrpScenariosRepository mrpScenariosService;
        private readonly IStringLocalizer<SharedMessages> localizer;

        public MrpScenariosController(
            IMrpScenariosRepository mrpScenariosService,
            IStringLocalizer<SharedMessages> localizer)
        {
            this.mrpScenariosService = mrpScenariosService;
            this.localizer = localizer;
        }

        /// <summary>
        /// Returns all MRP scenarios, including their configured filters, sorts and expands.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MrpScenarioDto>), 200)]
        public ActionResult<IQueryable<MrpScenarioDto>> Get()
            => Ok(mrpScenariosService.Get());

        /// <summary>
        /// Returns a specific MRP scenario by id.
        /// </summary>
        [HttpGet("{key}")]
        [OptimisticConcurrency("BEAS_MRP_PLANUNG")]
        [ProducesResponseType(typeof(MrpScenarioDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MrpScenarioDto>> Get([FromRoute] int key)
        {
            // The key is an int route value, so a non-numeric key never reaches this action.
            var result = await mrpScenariosService.GetByKeyAsync(key);
            if (result == null)
            {
                // key.ToString() uses the current culture; the value is only used in the not-found
                // message.
                return RENRIZANotFound("MRP_SCENARIO", key.ToString());
            }
            return Ok(result);
        }

        /// <summary>
        /// Returns the techno's default MRP read scope (filters + resolved expands).
        /// Used by the UI to initialize a planning page when the user has no personal scenario.
        /// </summary>
        [HttpGet("defaults")]
        [ProducesResponseType(typeof(MrpScenarioDto), 200)]
        public async Task<IActionResult> GetDefaults(CancellationToken ct)
        {
            var result = await mrpScenariosService.GetDefaultsAsync(ct);
            // Serialized with PascalCase options rather than the default formatter, so property
            // names keep their casing in the response.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Computes the planning-end date from <c>today + days</c> or from an explicit <c>date</c>.
        /// </summary>
        [HttpGet("planning-end")]
        [ProducesResponseType(typeof(MrpPlanningEndDto), 200)]
        public async Task<IActionResult> GetPlanningEnd(
            [FromQuery] int? days,
            [FromQuery] DateTime? date,
            CancellationToken ct)
        {
            // Both days and date may be null; the repository decides which one wins and what
            // happens when neither is given.
            var result = await mrpScenariosService.GetPlanningEndAsync(days, date, ct);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Creates a new MRP scenario.
        /// </summary>
        /// <param name="dto">Scenario data without id/isTechno/timestamps.</param>
        /// <param name="force">When true, bypasses the soft duplicate-name guard (returns 201 instead of 409).</param>
        [HttpPost]
        [RequirePermission("mrp-scenarios", AccessLevel.Write)]
        [ProducesResponseType(typeof(MrpScenarioDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<MrpScenarioDto>> Post(
            [FromBody] MrpScenarioDto dto,
            [FromQuery] bool force = false)
        {
            // With force false, a duplicate name may be rejected with 409; force true lets the
            // scenario be created anyway.
            var result = await mrpScenariosService.CreateAsync(dto, force);
            return CreatedAtAction(nameof(Get), new { key = result.Id }, result);
        }

        /// <summary>
        /// Updates an existing MRP scenario.
        /// </summary>
        [HttpPut("{key}")]
        [RequirePermission("mrp-scenarios", AccessLevel.Write)]
        [OptimisticConcurrency("BEAS_MRP_PLANUNG")]
        [ProducesResponseType(typeof(MrpScenarioDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<MrpScenarioDto>> Put(
            [FromRoute] int key,
            [FromBody] MrpScenarioDto dto,
            [FromQuery] bool force = false)
        {
            // The force flag has the same meaning as in Post, letting the update go through
            // despite a duplicate name.
            var result = await mrpScenariosService.UpdateAsync(key, dto, force);
            return Ok(result);
        }

        /// <summary>
        /// Deletes an MRP scenario.
        /// </summary>
        [HttpDelete("{key}")]
        [RequirePermission("mrp-scenarios", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Delete([FromRoute] int key)
        {
            // Delete may answer 409, for example when the scenario is still in use.
            await mrpScenariosService.DeleteAsync(key);
            return NoContent();
        }

        /// <summary>
        /// Copies an MRP scenario under a new name.
        /// </summary>
        [HttpPost("{key}/copy")]
        [RequirePermission("mrp-scenarios", AccessLevel.Write)]
        [ProducesResponseType(typeof(MrpScenarioDto), 201)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> Copy([FromRoute] int key)
        {
            // The suffix is resolved in the request culture, so the copy's name follows the
            // caller's language.
            var copySuffix = localizer[CopySuffixKey].Value;
            var copy = await mrpScenariosService.CopyAsync(key, copySuffix);
            // Location is set by hand because the result is a JsonResult, not CreatedAtAction; the
            // invariant culture keeps the id free of culture-specific digits.
            Response.Headers.Location = $"/api/renriza/MrpScenarios/{copy.Id.ToString(CultureInfo.InvariantCulture)}";
            // JsonResult returns 200 by default, so the status is set to 201 explicitly for a
            // created copy.
            return new JsonResult(copy, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
        }

        /// <summary>
        /// Lightweight endpoint returning only the period view of a scenario.
        /// </summary>
        [HttpGet("{key}/periods")]
        [ProducesResponseType(typeof(MrpScenarioPeriodsDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MrpScenarioPeriodsDto>> GetPeriods([FromRoute] int key)
        {
            var result = await mrpScenariosService.GetPeriodsAsync(key);
            if (result == null)
            {
                // A null result means the scenario does not exist, and it is reported the same way
                // as in Get.
                return RENRIZANotFound("MRP_SCENARIO", key.ToString());
            }
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
