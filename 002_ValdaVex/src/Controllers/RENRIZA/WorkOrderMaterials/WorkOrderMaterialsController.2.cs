using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderMaterials;

/// <summary>
/// Controller for managing Work Order Material (BOM Line) operations.
/// Supports OData queries (GET) and full CRUD operations.
/// </summary>
[Route("api/renriza/WorkOrderMaterials")]
[Tags("Work Order BOM Lines")]
[RequirePermission("work-orders", AccessLevel.Read)]
public class WorkOrderMaterialsController : BaseODataController
{
    private readonly IWorkOrderMaterialsRepository workOrderMaterialsService;

    public WorkOrderMaterialsController(IWorkOrderMaterialsRepository workOrderMaterialsService)
    {
        this.workOrderMaterialsService = workOrderMaterialsService;
    }

    /// <summary>
    /// Gets a queryable collection of Work Order Materials (BOM Lines).
    /// Supports OData query options including $filter, $select, $expand, $count, $orderby, $skip, $top.
    /// Composite primary key: DocEntry, LineNumber, BomLineId.
    /// Use $filter=keyDocEntry eq 1 and keyLineNumber eq 0 and keyBomLineId eq 0 to filter by keys.
    /// </summary>
    /// <returns>An OData queryable collection of Work Order Materials.</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderMaterialDto>), 200)]
    public ActionResult<IQueryable<WorkOrderMaterialDto>> Get()
    {
        var queryable = workOrderMaterialsService.Get();
        return Ok(queryable);
    }

    /// <summary>
    /// Gets a Work Order Material by its composite key, serialized in PascalCase.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyBomLineId}")]
    [ProducesResponseType(typeof(WorkOrderMaterialDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderMaterialDto>> Get(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyBomLineId)
    {
        var result = await workOrderMaterialsService.GetByKeyAsync(keyDocEntry, keyLineNumber, keyBomLineId);
        // Null is the only not-found signal checked here; the response names all three key parts
        // so the caller sees which composite key missed.
        if (result == null)
            return RENRIZANotFound("Work Order BOM Line", ("DocEntry", keyDocEntry), ("LineNumber", keyLineNumber), ("BomLineId", keyBomLineId));
        // The single-row read uses PascalCase, while Put returns through Ok with the default
        // serializer, so the two responses may differ in property casing.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Creates a new Work Order Material (BOM Line) using the supplied RENRIZA
    /// (PascalCase) DTO.
    /// </summary>
    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderMaterialDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<ActionResult<WorkOrderMaterialDto>> Post([FromBody] WorkOrderMaterialDto dto)
    {
        // The current user is passed down with every write so the repository can attribute or
        // authorize the change.
        var currentUser = GetCurrentUser();
        var created = await workOrderMaterialsService.CreateAsync(dto, currentUser);
        // Points the Location header at the three-part key Get overload by route values; the
        // anonymous object's names must match that action's route parameters, or link generation
        // fails.
        return CreatedAtAction(nameof(Get),
            new { keyDocEntry = created.DocEntry, keyLineNumber = created.LineNumber, keyBomLineId = created.BomLineId },
            created);
    }

    /// <summary>
    /// Updates a Work Order Material (BOM Line).
    /// </summary>
    [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyBomLineId}")]
    [RequirePermission("work-orders", AccessLevel.Write)]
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
        var currentUser = GetCurrentUser();
        // The route key is passed separately from the body, so key fields inside the DTO are not
        // what selects the row.
        var updated = await workOrderMaterialsService.UpdateAsync(keyDocEntry, keyLineNumber, keyBomLineId, dto, currentUser);
        return Ok(updated);
    }

    /// <summary>
    /// Deletes a Work Order Material (BOM Line) row.
    /// </summary>
    [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyBomLineId}")]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyBomLineId)
    {
        var currentUser = GetCurrentUser();
        // Missing rows produce no branch here; a 404 relies on the repository throwing, otherwise
        // the delete always answers 204.
        await workOrderMaterialsService.DeleteAsync(keyDocEntry, keyLineNumber, keyBomLineId, currentUser);
        return NoContent();
    }

    /// <summary>
    /// Renumbers the line IDs of the materials on the given position.
    /// </summary>
    [HttpPost("{keyDocEntry}/{keyLineNumber}/Renumber")]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Renumber(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber)
    {
        var currentUser = GetCurrentUser();
        // Renumbering works on all BOM lines under one position, so BomLineId values seen before
        // this call may no longer address the same lines.
        await workOrderMaterialsService.RenumberAsync(keyDocEntry, keyLineNumber, currentUser);
        return NoContent();
    }
}
