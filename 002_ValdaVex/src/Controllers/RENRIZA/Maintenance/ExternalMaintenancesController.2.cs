/*
 * Exposes external maintenance records over HTTP under api/renriza/ExternalMaintenances, and every
 * action delegates to one injected repository. The class-level attribute requires read access to
 * "external-maintenance", and each write action adds a Write requirement for the same permission
 * name. Create and update first fetch the current user and pass it with the DTO, while the keyed
 * read and delete pass only the key. Records are addressed by an integer key, which the 404 detail
 * calls MaintenanceNumber.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http.HttpResults;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Maintenance.ExternalMaintenance;

namespace ValdaVex.Controllers.RENRIZA.Maintenance
{
    [Route("api/renriza/ExternalMaintenances")]
    [Tags("External Maintenances")]
    [RequirePermission("external-maintenance", AccessLevel.Read)]
    public class ExternalMaintenancesController : BaseODataController
    {
        /// <summary>
        /// Repository held for the controller's lifetime; it produces the list queryable and
        /// performs every keyed lookup and write.
        /// </summary>
        private readonly IExternalMaintenancesRepository externalMaintenancesService;

        public ExternalMaintenancesController(IExternalMaintenancesRepository externalMaintenancesService)
        {
            this.externalMaintenancesService = externalMaintenancesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ExternalMaintenanceDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<ExternalMaintenanceDto>> Get()
        {
            // The queryable is wrapped in Ok without being enumerated, so no rows are read inside
            // this method.
            return Ok(externalMaintenancesService.Get());
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(ExternalMaintenanceDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<ExternalMaintenanceDto>> Get([FromRoute] int key)
        {
            var result = await externalMaintenancesService.GetByKeyAsync(key);
            // A null lookup becomes a 404 whose detail pairs the field name with the key as text,
            // so key 42 yields ("MaintenanceNumber", "42").
            if (result == null)
                return RENRIZANotFound("External Maintenance", ("MaintenanceNumber", key.ToString()));
            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("external-maintenance", AccessLevel.Write)]
        [ProducesResponseType(typeof(ExternalMaintenanceDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<ExternalMaintenanceDto>> Post([FromBody] ExternalMaintenanceDto dto)
        {
            var currentUser = GetCurrentUser();
            var result = await externalMaintenancesService.CreateAsync(dto, currentUser);
            // The key route value lets the Location header resolve to the single-record Get, using
            // the MaintenanceNumber on the created result rather than anything from the request.
            return CreatedAtAction(nameof(Get), new { key = result.MaintenanceNumber }, result);
        }

        [HttpPut("{key}")]
        [RequirePermission("external-maintenance", AccessLevel.Write)]
        [ProducesResponseType(typeof(ExternalMaintenanceDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<ExternalMaintenanceDto>> Put([FromRoute] int key, [FromBody] ExternalMaintenanceDto dto)
        {
            var currentUser = GetCurrentUser();
            // This body only ever returns 200 with the repository's result, so the documented 400
            // and 404 outcomes are not produced here.
            var result = await externalMaintenancesService.UpdateAsync(key, dto, currentUser);
            return Ok(result);
        }

        [HttpDelete("{key}")]
        [RequirePermission("external-maintenance", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] int key)
        {
            // NoContent is reached only when DeleteAsync completes without throwing.
            await externalMaintenancesService.DeleteAsync(key);
            return NoContent();
        }
    }
}
