/*
 * Serves parallel resources for work-order routing operations over HTTP. Each record is keyed by
 * document entry, line number, position id and parallel position id taken from the route. The
 * controller holds no logic of its own: each action calls the injected repository and converts the
 * result into 200, 201, 204 or a not-found response. READ on work-orders applies to the whole
 * class, and the write actions also demand WRITE, then pass the current user to the repository
 * alongside the payload.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderRoutingDALROREL;

[Route("api/renriza/WorkOrderRoutingParallel")]
[Tags("Work Order Operation Parallel")]
[RequirePermission("work-orders", AccessLevel.READ)]
public class WorkOrderRoutingParallelController : BaseODataController
{
    /// <summary>
    /// The only dependency; the constructor injects it and every action uses it.
    /// </summary>
    private readonly IWorkOrderRoutingDALRORELRepository dalrorelRepository;

    public WorkOrderRoutingParallelController(IWorkOrderRoutingDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderRoutingParallelDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WorkOrderRoutingParallelDto>> Get() =>
        Ok(dalrorelRepository.GetParallelResources());

    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyParallelPositionId}")]
    [ProducesResponseType(typeof(WorkOrderRoutingParallelDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingParallelDto>> Get(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId, [FromRoute] int keyParallelPositionId)
    {
        // The lookup needs all four keys. When nothing matches, RENRIZANotFound builds the 404
        // from the error code and the four values, for example 7/1/3/2 in that order.
        var result = await dalrorelRepository.GetParallelAsync(
            keyDocEntry, keyLineNumber, keyPosId, keyParallelPositionId);

        if (result is null) return RENRIZANotFound("WORK_ORDER_OPERATION_RESOURCE",
            keyDocEntry, keyLineNumber, keyPosId, keyParallelPositionId);

        return Ok(result);
    }

    // ── Write methods ──────────────────────────────────────────────────

    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.WRITE)]
    [ProducesResponseType(typeof(WorkOrderRoutingParallelDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<WorkOrderRoutingParallelDto>> Post([FromBody] WorkOrderRoutingParallelDto dto)
    {
        // The current user is obtained first so it can accompany the create request to the
        // repository.
        var user = GetCurrentUser();
        var result = await dalrorelRepository.CreateParallelAsync(dto, user);
        // The route values point CreatedAtAction at the keyed Get overload, and their names must
        // match its parameters. They are read from the created result, so any keys the repository
        // assigns appear in the Location header.
        return CreatedAtAction(nameof(Get),
            new { keyDocEntry = result.DocEntry, keyLineNumber = result.LineNumber,
                  keyPosId = result.PosId, keyParallelPositionId = result.ParallelPositionId },
            result);
    }

    [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyParallelPositionId}")]
    [RequirePermission("work-orders", AccessLevel.WRITE)]
    [ProducesResponseType(typeof(WorkOrderRoutingParallelDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingParallelDto>> Put(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId, [FromRoute] int keyParallelPositionId,
        [FromBody] WorkOrderRoutingParallelDto dto)
    {
        // Keys from the route and values from the body are handed on together with the user.
        // Whatever the repository returns is sent back with 200.
        var user = GetCurrentUser();
        var result = await dalrorelRepository.UpdateParallelAsync(
            keyDocEntry, keyLineNumber, keyPosId, keyParallelPositionId, dto, user);
        return Ok(result);
    }

    [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyParallelPositionId}")]
    [RequirePermission("work-orders", AccessLevel.WRITE)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId, [FromRoute] int keyParallelPositionId)
    {
        var user = GetCurrentUser();
        // The same four route values and the user go to DeleteAsync. A completed call ends in 204
        // with no body.
        await dalrorelRepository.DeleteAsync(
            keyDocEntry, keyLineNumber, keyPosId, keyParallelPositionId, user);
        return NoContent();
    }
}
