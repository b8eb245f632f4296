/*
 * Serves alternative resources for work-order routing operations over HTTP. Each record is
 * addressed by four integer route keys: document entry, line number, position id and alternative
 * position id. Every action hands its work to the injected repository and only maps the outcome to
 * a status code. The class-level attribute requires READ on work-orders for all actions, and POST,
 * PUT and DELETE each add a WRITE requirement on the same resource. Write actions also resolve the
 * current user and pass it to the repository with the data.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderRoutingDALROREL;

[Route("api/renriza/WorkOrderRoutingAlternative")]
[Tags("Work Order Operation Alternative")]
[RequirePermission("work-orders", AccessLevel.READ)]
public class WorkOrderRoutingAlternativeController : BaseODataController
{
    /// <summary>
    /// Set once in the constructor and shared by every action; all reads and writes go through this
    /// one repository.
    /// </summary>
    private readonly IWorkOrderRoutingDALRORELRepository dalrorelRepository;

    public WorkOrderRoutingAlternativeController(IWorkOrderRoutingDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderRoutingAlternativeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WorkOrderRoutingAlternativeDto>> Get() =>
        Ok(dalrorelRepository.GetAlternativeResources());

    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyAlternativePositionId}")]
    [ProducesResponseType(typeof(WorkOrderRoutingAlternativeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingAlternativeDto>> Get(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId, [FromRoute] int keyAlternativePositionId)
    {
        // A row is looked up by all four route values together. A null result becomes a 404 that
        // carries the WORK_ORDER_OPERATION_RESOURCE code and the same keys, so a request for
        // 100/2/5/1 reports exactly those four numbers.
        var result = await dalrorelRepository.GetAlternativeAsync(
            keyDocEntry, keyLineNumber, keyPosId, keyAlternativePositionId);

        if (result is null) return RENRIZANotFound("WORK_ORDER_OPERATION_RESOURCE",
            keyDocEntry, keyLineNumber, keyPosId, keyAlternativePositionId);

        return Ok(result);
    }

    // ── Write methods ──────────────────────────────────────────────────

    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.WRITE)]
    [ProducesResponseType(typeof(WorkOrderRoutingAlternativeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<WorkOrderRoutingAlternativeDto>> Post([FromBody] WorkOrderRoutingAlternativeDto dto)
    {
        // The user is resolved before the repository call so that it can be passed with dto to the
        // create.
        var user = GetCurrentUser();
        var result = await dalrorelRepository.CreateAlternativeAsync(dto, user);
        // nameof(Get) resolves to the keyed Get overload because the anonymous object supplies its
        // four parameter names. The values come from result rather than dto, so the Location link
        // uses the keys the repository returned. Renaming a route parameter without renaming it
        // here breaks link generation.
        return CreatedAtAction(nameof(Get),
            new { keyDocEntry = result.DocEntry, keyLineNumber = result.LineNumber,
                  keyPosId = result.PosId, keyAlternativePositionId = result.AlternativePositionId },
            result);
    }

    [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyAlternativePositionId}")]
    [RequirePermission("work-orders", AccessLevel.WRITE)]
    [ProducesResponseType(typeof(WorkOrderRoutingAlternativeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingAlternativeDto>> Put(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId, [FromRoute] int keyAlternativePositionId,
        [FromBody] WorkOrderRoutingAlternativeDto dto)
    {
        // The route keys select the record and dto carries the new values. Both go to the
        // repository unchanged with the user, and its result is returned with 200.
        var user = GetCurrentUser();
        var result = await dalrorelRepository.UpdateAlternativeAsync(
            keyDocEntry, keyLineNumber, keyPosId, keyAlternativePositionId, dto, user);
        return Ok(result);
    }

    [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyAlternativePositionId}")]
    [RequirePermission("work-orders", AccessLevel.WRITE)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId, [FromRoute] int keyAlternativePositionId)
    {
        var user = GetCurrentUser();
        // DeleteAsync yields no value, so completion is reported as 204 with an empty body.
        await dalrorelRepository.DeleteAsync(
            keyDocEntry, keyLineNumber, keyPosId, keyAlternativePositionId, user);
        return NoContent();
    }
}
