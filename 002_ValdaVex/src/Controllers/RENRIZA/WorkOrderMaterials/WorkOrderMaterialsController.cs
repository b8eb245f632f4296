/*
 * Handles the BOM lines of a work order position, each addressed by document entry, position line
 * and BOM line id. It offers a list read, a keyed read, create, update, delete and a renumber
 * across a position's lines. Every action delegates to the injected repository. The write actions
 * first take the caller's name from GetCurrentUser and pass it along with the keys. Reads need
 * read-only access to work-orders, while each write action carries a second attribute asking for
 * the Standard level on the same key.
 */
using System.Net.Mime;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderMaterials;

/// <summary>
/// CRUD for the work-order position's BOM lines (BEAS_FTSTL).
/// </summary>
[Route("api/renriza/WorkOrderMaterials")]
[Tags("Work Order BOM Lines")]
[RequirePermission("work-orders", AccessLevel.ReadOnly)]
public class WorkOrderMaterialsController : BaseODataController
{
    private readonly IWorkOrderMaterialsRepository workOrderMaterialsService;

    public WorkOrderMaterialsController(IWorkOrderMaterialsRepository workOrderMaterialsService)
    {
        this.workOrderMaterialsService = workOrderMaterialsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderMaterialDto>), 200)]
    public ActionResult<IQueryable<WorkOrderMaterialDto>> Get()
    {
        return Ok(workOrderMaterialsService.Get());
    }

    /// <summary>
    /// The OptimisticConcurrency attribute gets the table name and, as strings, the names of the
    /// three route parameters, so those strings have to be kept in step if a parameter is renamed.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyBomLineId}")]
    [OptimisticConcurrency("BEAS_FTSTL", "keyDocEntry", "keyLineNumber", "keyBomLineId")]
    [ProducesResponseType(typeof(WorkOrderMaterialDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderMaterialDto>> Get([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyBomLineId)
    {
        var item = await workOrderMaterialsService.GetByKeyAsync(keyDocEntry, keyLineNumber, keyBomLineId);
        // A missing line yields the RENRIZA not-found response with all three key parts rather than a
        // null body.
        if (item is null) return RENRIZANotFound("WORK_ORDER_BOM_LINE", keyDocEntry, keyLineNumber, keyBomLineId);
        return new JsonResult(item, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.Standard)]
    [ProducesResponseType(typeof(WorkOrderMaterialDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<ActionResult<WorkOrderMaterialDto>> Post([FromBody] WorkOrderMaterialDto dto)
    {
        var username = GetCurrentUser();
        var result = await workOrderMaterialsService.CreateAsync(dto, username);
        // nameof(Get) matches both Get overloads, but the three route values supplied line up with
        // the keyed one, so the Location header points at the new line's keyed URL. The body is
        // the DTO as the repository returned it.
        return CreatedAtAction(nameof(Get), new { keyDocEntry = result.DocEntry, keyLineNumber = result.LineNumber, keyBomLineId = result.BomLineId }, result);
    }

    [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyBomLineId}")]
    [RequirePermission("work-orders", AccessLevel.Standard)]
    [OptimisticConcurrency("BEAS_FTSTL", "keyDocEntry", "keyLineNumber", "keyBomLineId")]
    [ProducesResponseType(typeof(WorkOrderMaterialDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderMaterialDto>> Put(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyBomLineId,
        [FromBody] WorkOrderMaterialDto dto)
    {
        var username = GetCurrentUser();
        // The route keys that identify the line are passed separately from the body DTO. The
        // result goes back through Ok, so it is written by the default formatter rather than with
        // the PascalCase options used by the keyed read.
        var result = await workOrderMaterialsService.UpdateAsync(keyDocEntry, keyLineNumber, keyBomLineId, dto, username);
        return Ok(result);
    }

    [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyBomLineId}")]
    [RequirePermission("work-orders", AccessLevel.Standard)]
    [ProducesResponseType(204)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyBomLineId)
    {
        var username = GetCurrentUser();
        // The delete returns nothing, so once the repository call completes without throwing, the
        // response is 204 with no body.
        await workOrderMaterialsService.DeleteAsync(keyDocEntry, keyLineNumber, keyBomLineId, username);
        return NoContent();
    }

    [HttpPost("{keyDocEntry}/{keyLineNumber}/Renumber")]
    [RequirePermission("work-orders", AccessLevel.Standard)]
    [ProducesResponseType(204)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Renumber([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber)
    {
        var username = GetCurrentUser();
        // Renumbering works on a whole position rather than on one line, which is why the route
        // stops at the position keys. The 409 listed above can only come from the repository call,
        // since this method returns nothing but 204 itself.
        await workOrderMaterialsService.RenumberAsync(keyDocEntry, keyLineNumber, username);
        return NoContent();
    }
}
