/*
 * Provides CRUD endpoints for the tool records attached to work order routing operations, each
 * identified by DocEntry, LineNumber, PosId and ToolPositionId. The actions delegate to the shared
 * routing repository, which holds all the data access. The controller checks permissions, obtains
 * the user for writes, and builds 201 links, 404 bodies and 204 replies.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.RENRIZA.WorkOrderRoutingDALROREL;

/// <summary>
/// Reads need only ReadOnly on work-orders. The write actions below each declare ReadWrite in
/// addition to this check.
/// </summary>
[Route("api/renriza/WorkOrderRoutingTool")]
[Tags("Work Order Operation Tool")]
[RequirePermission("work-orders", AccessLevel.ReadOnly)]
public class WorkOrderRoutingToolController : BaseODataController
{
    /// <summary>
    /// This repository interface is shared with the alternative and parallel controllers. Here only
    /// its tool methods and DeleteAsync are called.
    /// </summary>
    private readonly IWorkOrderRoutingDALRORELRepository dalrorelRepository;

    public WorkOrderRoutingToolController(IWorkOrderRoutingDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderRoutingToolDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WorkOrderRoutingToolDto>> Get()
    {
        // The tool queryable goes to Ok unenumerated, so this action does not load the rows
        // itself.
        return Ok(dalrorelRepository.GetTools());
    }

    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyToolPositionId}")]
    [ProducesResponseType(typeof(WorkOrderRoutingToolDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingToolDto>> Get(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyPosId, [FromRoute] int keyToolPositionId)
    {
        // The route keys are passed in URL order: DocEntry, LineNumber, PosId, then
        // ToolPositionId.
        var dto = await dalrorelRepository.GetToolAsync(keyDocEntry, keyLineNumber, keyPosId, keyToolPositionId);
        // A null from the repository becomes a 404 that names Work Order Operation Tool and lists
        // all four keys, for example DocEntry 7, LineNumber 0, PosId 10, ToolPositionId 3.
        if (dto is null) return RENRIZANotFound("Work Order Operation Tool", ("DocEntry", keyDocEntry), ("LineNumber", keyLineNumber), ("PosId", keyPosId), ("ToolPositionId", keyToolPositionId));
        return Ok(dto);
    }

    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(WorkOrderRoutingToolDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<WorkOrderRoutingToolDto>> Post([FromBody] WorkOrderRoutingToolDto dto)
    {
        // The caller is resolved first so that the repository receives the user with the new tool
        // record.
        var currentUser = GetCurrentUser();
        var created = await dalrorelRepository.CreateToolAsync(dto, currentUser);
        // Because the Location link is built from the returned record, keys filled in during
        // creation are reflected in it. For example, 7, 0, 10 and 3 give
        // api/renriza/WorkOrderRoutingTool/7/0/10/3, and renaming a route parameter without
        // updating this object would break that link.
        return CreatedAtAction(nameof(Get), new { keyDocEntry = created.DocEntry, keyLineNumber = created.LineNumber, keyPosId = created.PosId, keyToolPositionId = created.ToolPositionId }, created);
    }

    [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyToolPositionId}")]
    [RequirePermission("work-orders", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(WorkOrderRoutingToolDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingToolDto>> Put(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyPosId, [FromRoute] int keyToolPositionId, [FromBody] WorkOrderRoutingToolDto dto)
    {
        var currentUser = GetCurrentUser();
        // The record to update is chosen by the URL keys, and the body carries the new contents.
        // This method does not compare the two.
        var updated = await dalrorelRepository.UpdateToolAsync(keyDocEntry, keyLineNumber, keyPosId, keyToolPositionId, dto, currentUser);
        // The response is the updated record that the repository returns.
        return Ok(updated);
    }

    [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyToolPositionId}")]
    [RequirePermission("work-orders", AccessLevel.ReadWrite)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyPosId, [FromRoute] int keyToolPositionId)
    {
        var currentUser = GetCurrentUser();
        // No lookup is done first. The action returns 204 whenever this call finishes without
        // throwing.
        await dalrorelRepository.DeleteAsync(keyDocEntry, keyLineNumber, keyPosId, keyToolPositionId, currentUser);
        return NoContent();
    }
}
