/*
 * Exposes create, read, update and delete endpoints for maintenance statuses under
 * api/renriza/MaintenanceStatuses, keyed by a string, and passes each request to an injected
 * IMaintenanceStatusesRepository. The class-level attribute asks for Read on maintenance-statuses,
 * and each write action adds WriteCreate for that area. Create and update fetch the caller through
 * GetCurrentUser before calling the repository. Delete sends the key alone.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Maintenance
{
    [Route("api/renriza/MaintenanceStatuses")]
    [Tags("Maintenance Statuses")]
    [RequirePermission("maintenance-statuses", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class MaintenanceStatusesController : BaseODataController
    {
        /// <summary>
        /// Assigned once in the constructor and shared by all actions in this controller.
        /// </summary>
        private readonly IMaintenanceStatusesRepository maintenanceStatusesService;
        public MaintenanceStatusesController(IMaintenanceStatusesRepository maintenanceStatusesService)
        {
            this.maintenanceStatusesService = maintenanceStatusesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MaintenanceStatusDto>), 200)]
        public ActionResult<IQueryable<MaintenanceStatusDto>> Get()
        {
            // The query from the repository goes into Ok as is, with no filtering or materializing
            // here.
            return Ok(maintenanceStatusesService.Get());
        }

        /// <summary>
        /// Status keys are strings and go to the repository and to RENRIZANotFound unchanged. Unlike
        /// internal maintenances, this read carries no concurrency attribute.
        /// </summary>
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(MaintenanceStatusDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MaintenanceStatusDto>> Get([FromRoute] string key)
        {
            var result = await maintenanceStatusesService.GetByKeyAsync(key);
            if (result is null)
                return RENRIZANotFound("MAINTENANCE_STATUS", key);
            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("maintenance-statuses", BeasBusiness.Models.Permission.AccessLevel.WriteCreate)]
        [ProducesResponseType(typeof(MaintenanceStatusDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<MaintenanceStatusDto>> Post([FromBody] MaintenanceStatusDto dto)
        {
            var currentUser = GetCurrentUser();
            var dtoResult = await maintenanceStatusesService.CreateAsync(dto, currentUser);
            // StatusId from the created DTO fills the key route value for the Location link. This
            // action is the only one here that also declares a 409 response.
            return CreatedAtAction("Get", new { key = dtoResult.StatusId }, dtoResult);
        }

        [HttpPut("{key}")]
        [RequirePermission("maintenance-statuses", BeasBusiness.Models.Permission.AccessLevel.WriteCreate)]
        [ProducesResponseType(typeof(MaintenanceStatusDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<MaintenanceStatusDto>> Put([FromRoute] string key, [FromBody] MaintenanceStatusDto dto)
        {
            var currentUser = GetCurrentUser();
            // The route key and the body are passed separately, and UpdateAsync's result goes out
            // through Ok with no null check in this method.
            var dtoResult = await maintenanceStatusesService.UpdateAsync(key, dto, currentUser);
            return Ok(dtoResult);
        }

        [HttpDelete("{key}")]
        [RequirePermission("maintenance-statuses", BeasBusiness.Models.Permission.AccessLevel.WriteCreate)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // Unlike create and update, no user is passed to the repository for deletion.
            await maintenanceStatusesService.DeleteAsync(key);
            return NoContent();
        }
    }
}
