/*
 * Handles repair types over HTTP, with every action a thin call into IRepairTypesRepository: a
 * queryable list, a keyed read, and create, update and delete. "repair-types" Read guards the
 * whole controller, and Write is added on Post, Put and Delete. The keyed Get and Put share the
 * "BEAS_RECLAMATION_REPAIR" OptimisticConcurrency attribute, and Delete alone declares a 409
 * Conflict.
 */
using System.Net;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.RepairType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.RepairTypes;

[Route("api/renriza/RepairTypes")]
[Tags("Repair Types")]
[RequirePermission("repair-types", AccessLevel.Read)]
public class RepairTypesController : BaseODataController
{
    private readonly IRepairTypesRepository repairTypesService;

    public RepairTypesController(IRepairTypesRepository repairTypesService)
    {
        this.repairTypesService = repairTypesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<RepairTypeDto>), (int)HttpStatusCode.OK)]
    public ActionResult<IQueryable<RepairTypeDto>> Get()
    {
        // The query from the repository is handed back without materializing it, and this method
        // applies no query options itself.
        return Ok(repairTypesService.Get());
    }

    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_RECLAMATION_REPAIR")]
    [ProducesResponseType(typeof(RepairTypeDto), (int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    public async Task<ActionResult<RepairTypeDto>> Get([FromRoute] string key)
    {
        var item = await repairTypesService.GetByKeyAsync(key);
        if (item == null)
        {
            // A null lookup result is reported through RENRIZANotFound with the "REPAIR_TYPE" code
            // and the key that was asked for.
            return RENRIZANotFound("REPAIR_TYPE", key);
        }

        return Ok(item);
    }

    [HttpPost]
    [RequirePermission("repair-types", AccessLevel.Write)]
    [ProducesResponseType(typeof(RepairTypeDto), (int)HttpStatusCode.Created)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    public async Task<ActionResult<RepairTypeDto>> Post([FromBody] RepairTypeDto dto)
    {
        var currentUser = GetCurrentUser();
        var createdItem = await repairTypesService.CreateAsync(dto, currentUser);
        // Code on the returned item, not on the submitted dto, supplies the key for the Location
        // header that targets the keyed Get.
        return CreatedAtAction(nameof(Get), new { key = createdItem.Code }, createdItem);
    }

    [HttpPut("{key}")]
    [RequirePermission("repair-types", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_RECLAMATION_REPAIR")]
    [ProducesResponseType(typeof(RepairTypeDto), (int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    public async Task<ActionResult<RepairTypeDto>> Put([FromRoute] string key, [FromBody] RepairTypeDto dto)
    {
        var currentUser = GetCurrentUser();
        // The key, the body and the current user all go to UpdateAsync, and this action adds no
        // existence check of its own.
        var updatedItem = await repairTypesService.UpdateAsync(key, dto, currentUser);
        return Ok(updatedItem);
    }

    [HttpDelete("{key}")]
    [RequirePermission("repair-types", AccessLevel.Write)]
    [ProducesResponseType((int)HttpStatusCode.NoContent)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    [ProducesResponseType((int)HttpStatusCode.Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // Completion of DeleteAsync is awaited before the 204 is returned, and no result from it
        // is examined.
        await repairTypesService.DeleteAsync(key);
        return NoContent();
    }
}
