/*
 * Serves CRUD endpoints for work order routing parallel records, keyed by DocEntry, LineNumber,
 * PosId and ParallelPositionId in that route order. Each action forwards to the shared routing
 * repository and maps its result to 200, 201, 204 or 404. Read access needs only ReadOnly on
 * work-orders, while writes stack ReadWrite on top and pass the current user to the repository.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.RENRIZA.WorkOrderRoutingDALROREL;

/// <summary>
/// Every action inherits this ReadOnly check. POST, PUT and DELETE each add their own ReadWrite
/// attribute, so removing one of those attributes would open that write to read-only users.
/// </summary>
[Route("api/renriza/WorkOrderRoutingParallel")]
[Tags("Work Order Operation Parallel")]
[RequirePermission("work-orders", AccessLevel.ReadOnly)]
public class WorkOrderRoutingParallelController : BaseODataController
{
    /// <summary>
    /// This field is assigned once through constructor injection and is then used by every action.
    /// </summary>
    private readonly IWorkOrderRoutingDALRORELRepository dalrorelRepository;

    public WorkOrderRoutingParallelController(IWorkOrderRoutingDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderRoutingParallelDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WorkOrderRoutingParallelDto>> Get()
    {
        // The parallel-resource queryable is returned as it comes from the repository, with no
        // filtering or paging applied in this method.
        return Ok(dalrorelRepository.GetParallelResources());
    }

    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyParallelPositionId}")]
    [ProducesResponseType(typeof(WorkOrderRoutingParallelDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingParallelDto>> Get(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyPosId, [FromRoute] int keyParallelPositionId)
    {
        // The four route segments are passed to the repository in the same order they appear in
        // the URL.
        var dto = await dalrorelRepository.GetParallelAsync(keyDocEntry, keyLineNumber, keyPosId, keyParallelPositionId);
        // When no record is found, the 404 lists the entity label and all four key name and value
        // pairs, so the client can see exactly which combination missed.
        if (dto is null) return RENRIZANotFound("Work Order Operation Parallel", ("DocEntry", keyDocEntry), ("LineNumber", keyLineNumber), ("PosId", keyPosId), ("ParallelPositionId", keyParallelPositionId));
        return Ok(dto);
    }

    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(WorkOrderRoutingParallelDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<WorkOrderRoutingParallelDto>> Post([FromBody] WorkOrderRoutingParallelDto dto)
    {
        // The current user is read before the create call so that the repository receives it along
        // with the payload.
        var currentUser = GetCurrentUser();
        var created = await dalrorelRepository.CreateParallelAsync(dto, currentUser);
        // The route values are taken from the created record, so a ParallelPositionId set by the
        // repository is the one that appears in the link. For example, 20, 1, 30 and 2 give
        // api/renriza/WorkOrderRoutingParallel/20/1/30/2.
        return CreatedAtAction(nameof(Get), new { keyDocEntry = created.DocEntry, keyLineNumber = created.LineNumber, keyPosId = created.PosId, keyParallelPositionId = created.ParallelPositionId }, created);
    }

    [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyParallelPositionId}")]
    [RequirePermission("work-orders", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(WorkOrderRoutingParallelDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingParallelDto>> Put(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyPosId, [FromRoute] int keyParallelPositionId, [FromBody] WorkOrderRoutingParallelDto dto)
    {
        var currentUser = GetCurrentUser();
        // The keys from the URL identify the record to change, and the body supplies the new
        // values. No check here ties the two together.
        var updated = await dalrorelRepository.UpdateParallelAsync(keyDocEntry, keyLineNumber, keyPosId, keyParallelPositionId, dto, currentUser);
        // The client gets back the record returned by the repository, not the body it sent.
        return Ok(updated);
    }

    [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyParallelPositionId}")]
    [RequirePermission("work-orders", AccessLevel.ReadWrite)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyPosId, [FromRoute] int keyParallelPositionId)
    {
        var currentUser = GetCurrentUser();
        // The action takes no body and returns no entity. A completed call becomes 204, and any
        // failure has to surface as an exception from the repository.
        await dalrorelRepository.DeleteAsync(keyDocEntry, keyLineNumber, keyPosId, keyParallelPositionId, currentUser);
        return NoContent();
    }
}
