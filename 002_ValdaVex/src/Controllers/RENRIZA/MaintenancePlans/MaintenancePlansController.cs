/*
 * Exposes endpoints for maintenance plans under api/renriza/MaintenancePlans, each addressed by a
 * two-part route key: an int maintenance number followed by a string plan id. Every action
 * delegates to an injected IMaintenancePlansRepository. Besides create, read, update and delete,
 * the controller offers plan counters, order scheduling for one plan, and copying plans from one
 * maintenance number to another. Writes fetch the caller through GetCurrentUser before the
 * repository call. Most responses are written through JsonResult with
 * RenrizaJsonOptions.PascalCase, while the list and copy results go through Ok.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.MaintenancePlans
{
    /// <summary>
    /// The class attribute lists four areas at Read. Every write action instead lists only
    /// internal-maintenance and external-maintenance, at WriteCreate.
    /// </summary>
    [Route("api/renriza/MaintenancePlans")]
    [Tags("Maintenance Plans")]
    [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.Read, "resources", "tools", "internal-maintenance", "external-maintenance")]
    public class MaintenancePlansController : BaseODataController
    {
        /// <summary>
        /// Set once by the constructor and used by every action.
        /// </summary>
        private readonly IMaintenancePlansRepository maintenancePlansService;
        public MaintenancePlansController(IMaintenancePlansRepository maintenancePlansService)
        {
            this.maintenancePlansService = maintenancePlansService;
        }

        [HttpGet]
        public ActionResult<IQueryable<MaintenancePlanDto>> Get()
        {
            // The repository's query is wrapped in Ok without being enumerated here.
            return Ok(maintenancePlansService.Get());
        }

        [HttpGet("{keyMaintenanceNumber}/{keyPlanId}")]
        [ProducesResponseType(typeof(MaintenancePlanDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MaintenancePlanDto>> GetByKey([FromRoute] int keyMaintenanceNumber, [FromRoute] string keyPlanId)
        {
            // Both route parts form the key. For example, api/renriza/MaintenancePlans/17/A looks
            // up maintenance number 17 and plan id "A".
            var result = await maintenancePlansService.GetByKeyAsync(keyMaintenanceNumber, keyPlanId);
            if (result is null)
                return RENRIZANotFound("MAINTENANCE_PLAN", keyMaintenanceNumber, keyPlanId);
            // Serialized with RenrizaJsonOptions.PascalCase through JsonResult rather than Ok.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost]
        [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.WriteCreate, "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(MaintenancePlanDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<MaintenancePlanDto>> Post([FromBody] MaintenancePlanDto dto)
        {
            var currentUser = GetCurrentUser();
            var result = await maintenancePlansService.CreateAsync(dto, currentUser);
            // CreatedAtAction targets GetByKey, so the new record's MaintenanceNumber and PlanId
            // fill both route parts. A result with 17 and "A" links to
            // api/renriza/MaintenancePlans/17/A.
            return CreatedAtAction("GetByKey", new { keyMaintenanceNumber = result.MaintenanceNumber, keyPlanId = result.PlanId }, result);
        }

        [HttpPut("{keyMaintenanceNumber}/{keyPlanId}")]
        [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.WriteCreate, "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(MaintenancePlanDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MaintenancePlanDto>> Put([FromRoute] int keyMaintenanceNumber, [FromRoute] string keyPlanId, [FromBody] MaintenancePlanDto dto)
        {
            var currentUser = GetCurrentUser();
            // The result is written as PascalCase JSON with no null check in this method.
            var result = await maintenancePlansService.UpdateAsync(keyMaintenanceNumber, keyPlanId, dto, currentUser);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpDelete("{keyMaintenanceNumber}/{keyPlanId}")]
        [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.WriteCreate, "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Delete([FromRoute] int keyMaintenanceNumber, [FromRoute] string keyPlanId)
        {
            // Only the two key parts reach DeleteAsync. No user is read, and 204 follows once the
            // call completes without throwing.
            await maintenancePlansService.DeleteAsync(keyMaintenanceNumber, keyPlanId);
            return NoContent();
        }

        [HttpGet("{keyMaintenanceNumber}/{keyPlanId}/counters")]
        [ProducesResponseType(typeof(MaintenancePlanCountersDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MaintenancePlanCountersDto>> GetCounters([FromRoute] int keyMaintenanceNumber, [FromRoute] string keyPlanId)
        {
            // The counters come straight from the repository and are written as PascalCase JSON,
            // with no null check in this method.
            var result = await maintenancePlansService.GetCountersAsync(keyMaintenanceNumber, keyPlanId);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("{keyMaintenanceNumber}/{keyPlanId}/schedule")]
        [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.WriteCreate, "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(MaintenancePlanScheduleResultDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MaintenancePlanScheduleResultDto>> Schedule(
            [FromRoute] int keyMaintenanceNumber,
            [FromRoute] string keyPlanId,
            [FromBody] MaintenancePlanScheduleRequestDto request)
        {
            var currentUser = GetCurrentUser();
            // The plan's two key parts, the request body and the current user all go to
            // ScheduleOrdersAsync, and its result is returned with 200.
            var result = await maintenancePlansService.ScheduleOrdersAsync(keyMaintenanceNumber, keyPlanId, request, currentUser);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("copy")]
        [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.WriteCreate, "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(int), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<int>> Copy([FromBody] MaintenancePlanCopyRequestDto request)
        {
            var currentUser = GetCurrentUser();
            // Both maintenance numbers come from the body rather than the route, so no plan id is
            // involved in a copy.
            var result = await maintenancePlansService.CopyAsync(
                request.SourceMaintenanceNumber,
                request.TargetMaintenanceNumber,
                currentUser);
            // CopyAsync's int result goes through Ok, not through the PascalCase JsonResult used
            // elsewhere in this controller.
            return Ok(result);
        }
    }
}
