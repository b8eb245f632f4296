/*
 * Exposes HTTP endpoints for work order operations keyed by DocEntry, LineNumber and PosId, plus
 * two routing-wide actions keyed only by DocEntry and LineNumber: planned times and renumbering.
 * Each action forwards to one injected IWorkOrderRoutingsRepository. The class attribute requires
 * read access to work-orders, and every action that changes data adds the write level. The keyed
 * Get and planned-times responses are built as JsonResult with RenrizaJsonOptions.PascalCase,
 * while the list, Post and Put responses wrap their result in Ok.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderRoutings;

[Route("api/renriza/WorkOrderRoutings")]
[Tags("Work Order Operations")]
[RequirePermission("work-orders", AccessLevel.Read)]
public class WorkOrderRoutingsController : BaseODataController
{
    /// <summary>
    /// This is the only dependency, and every action uses it.
    /// </summary>
    private readonly IWorkOrderRoutingsRepository workOrderRoutingsService;

    public WorkOrderRoutingsController(IWorkOrderRoutingsRepository workOrderRoutingsService)
    {
        this.workOrderRoutingsService = workOrderRoutingsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderRoutingDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WorkOrderRoutingDto>> Get()
    {
        // The queryable is passed to Ok unmaterialized, so the query runs when the response is
        // serialized.
        return Ok(workOrderRoutingsService.Get());
    }

    /// <summary>
    /// Planned setup/operation durations for every operation in one
    /// work order routing.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/planned-times")]
    [ProducesResponseType(typeof(global::System.Collections.Generic.IReadOnlyList<BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderOperationPlannedTimeDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetPlannedTimes(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        CancellationToken ct)
    {
        // ASP.NET Core binds ct to the request's abort token, so the repository receives it for
        // this call.
        var result = await workOrderRoutingsService.GetPlannedTimesAsync(keyDocEntry, keyLineNumber, ct);
        // Because JsonResult is given explicit serializer options, this body is written with
        // RenrizaJsonOptions.PascalCase rather than with the output formatter settings that Ok
        // responses use.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// The attribute receives the table BEAS_FTAPL and this action's three route parameter names as
    /// strings, with BEAS_FTAPL_WKZ in Including; Put carries identical arguments, so keep the two
    /// attributes and the parameter names in step.
    /// </summary>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyPosId}")]
    [OptimisticConcurrency("BEAS_FTAPL", "keyDocEntry", "keyLineNumber", "keyPosId", Including = ["BEAS_FTAPL_WKZ"])]
    [ProducesResponseType(typeof(WorkOrderRoutingDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingDto>> Get(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId)
    {
        var dto = await workOrderRoutingsService.GetByKeyAsync(keyDocEntry, keyLineNumber, keyPosId);
        if (dto is null)
        {
            // A null lookup yields the not-found result with the operation code and the three key
            // values in route order.
            return RENRIZANotFound("WORK_ORDER_OPERATION", keyDocEntry, keyLineNumber, keyPosId);
        }

        // A found operation goes through the same PascalCase JsonResult as planned times, not
        // through Ok.
        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderRoutingDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<WorkOrderRoutingDto>> Post([FromBody] WorkOrderRoutingDto dto)
    {
        var user = GetCurrentUser();
        var created = await workOrderRoutingsService.CreateAsync(dto, user);
        // nameof(Get) names both Get overloads, and the three route values supplied here match
        // only the keyed route, so the location points at the created operation.
        return CreatedAtAction(nameof(Get), new { keyDocEntry = created.DocEntry, keyLineNumber = created.LineNumber, keyPosId = created.PosId }, created);
    }

    [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyPosId}")]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_FTAPL", "keyDocEntry", "keyLineNumber", "keyPosId", Including = ["BEAS_FTAPL_WKZ"])]
    [ProducesResponseType(typeof(WorkOrderRoutingDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingDto>> Put(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId,
        [FromBody] WorkOrderRoutingDto dto)
    {
        var user = GetCurrentUser();
        // The route keys locate the operation independently of the body DTO, and the repository's
        // returned object is sent back.
        var updated = await workOrderRoutingsService.UpdateAsync(keyDocEntry, keyLineNumber, keyPosId, dto, user);
        return Ok(updated);
    }

    /// <summary>
    /// Deletes one operation.
    /// </summary>
    [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyPosId}")]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId)
    {
        var user = GetCurrentUser();
        // A completed delete returns 204 with no body.
        await workOrderRoutingsService.DeleteAsync(keyDocEntry, keyLineNumber, keyPosId, user);
        return NoContent();
    }

    /// <summary>
    /// Renumbers the operations of one work order routing.
    /// </summary>
    [HttpPost("{keyDocEntry}/{keyLineNumber}/Renumber")]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Renumber(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber)
    {
        var user = GetCurrentUser();
        // Renumbering is scoped to the whole routing by DocEntry and LineNumber only, takes no
        // request body, and returns 204 when the repository call completes.
        await workOrderRoutingsService.RenumberAsync(keyDocEntry, keyLineNumber, user);
        return NoContent();
    }
}
