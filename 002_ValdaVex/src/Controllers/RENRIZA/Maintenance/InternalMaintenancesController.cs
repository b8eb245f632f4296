/*
 * Exposes create, read, update and delete endpoints for internal maintenance records under
 * api/renriza/InternalMaintenances, keyed by an int, and hands each request to an injected
 * IInternalMaintenancesRepository. The class-level attribute asks for Read on
 * internal-maintenance, and each write action adds WriteCreate for the same area. Create and
 * update read the caller through GetCurrentUser first and pass it on with the key and body. Delete
 * passes only the key. A per-record change log is served on its own sub-route.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Maintenance
{
    [Route("api/renriza/InternalMaintenances")]
    [Tags("Internal Maintenances")]
    [RequirePermission("internal-maintenance", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class InternalMaintenancesController : BaseODataController
    {
        /// <summary>
        /// Set once by the constructor and used by every action, so all data access goes through
        /// this repository.
        /// </summary>
        private readonly IInternalMaintenancesRepository internalMaintenancesService;
        public InternalMaintenancesController(IInternalMaintenancesRepository internalMaintenancesService)
        {
            this.internalMaintenancesService = internalMaintenancesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<InternalMaintenanceDto>), 200)]
        public ActionResult<IQueryable<InternalMaintenanceDto>> Get()
        {
            // The repository's query is wrapped in Ok and is not enumerated in this method.
            return Ok(internalMaintenancesService.Get());
        }

        /// <summary>
        /// Only this read and Put carry OptimisticConcurrency, and both name the same table.
        /// </summary>
        [HttpGet("{key}")]
        [OptimisticConcurrency("BEAS_MAINTENANCEOBJECT")]
        [ProducesResponseType(typeof(InternalMaintenanceDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<InternalMaintenanceDto>> Get([FromRoute] int key)
        {
            var result = await internalMaintenancesService.GetByKeyAsync(key);
            // A missing record gives a 404 through RENRIZANotFound. The int key is passed as text, so
            // 17 becomes "17".
            if (result is null)
                return RENRIZANotFound("INTERNAL_MAINTENANCE", key.ToString());
            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("internal-maintenance", BeasBusiness.Models.Permission.AccessLevel.WriteCreate)]
        [ProducesResponseType(typeof(InternalMaintenanceDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<InternalMaintenanceDto>> Post([FromBody] InternalMaintenanceDto dto)
        {
            var currentUser = GetCurrentUser();
            var dtoResult = await internalMaintenancesService.CreateAsync(dto, currentUser);
            // The new record's MaintenanceNumber becomes the key route value for the Location link
            // to Get, and the created DTO is the 201 body.
            return CreatedAtAction("Get", new { key = dtoResult.MaintenanceNumber }, dtoResult);
        }

        [HttpPut("{key}")]
        [RequirePermission("internal-maintenance", BeasBusiness.Models.Permission.AccessLevel.WriteCreate)]
        [OptimisticConcurrency("BEAS_MAINTENANCEOBJECT")]
        [ProducesResponseType(typeof(InternalMaintenanceDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<InternalMaintenanceDto>> Put([FromRoute] int key, [FromBody] InternalMaintenanceDto dto)
        {
            var currentUser = GetCurrentUser();
            var dtoResult = await internalMaintenancesService.UpdateAsync(key, dto, currentUser);
            return Ok(dtoResult);
        }

        [HttpDelete("{key}")]
        [RequirePermission("internal-maintenance", BeasBusiness.Models.Permission.AccessLevel.WriteCreate)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] int key)
        {
            // No current user is read for deletion, and 204 is returned once DeleteAsync completes
            // without throwing.
            await internalMaintenancesService.DeleteAsync(key);
            return NoContent();
        }

        [HttpGet("{key}/changelog")]
        [ProducesResponseType(typeof(List<BeasBusiness.Models.ChangeLog.ChangeLogEntryDto>), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<List<BeasBusiness.Models.ChangeLog.ChangeLogEntryDto>>> GetChangeLog([FromRoute] int key)
        {
            var entries = await internalMaintenancesService.GetChangeLogAsync(key);
            // JsonResult with RenrizaJsonOptions.PascalCase is used instead of Ok, so property
            // naming follows those options rather than the default output settings.
            return new JsonResult(entries, RenrizaJsonOptions.PascalCase);
        }
    }
}
