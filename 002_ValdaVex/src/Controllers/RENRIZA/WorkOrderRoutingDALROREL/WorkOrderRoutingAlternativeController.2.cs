/*
 * Exposes REST endpoints that list, read, create, update and delete work order routing alternative
 * records, each addressed by four integer keys: DocEntry, LineNumber, PosId and
 * AlternativePositionId. Every action passes straight to the injected routing repository, and the
 * controller only turns the outcome into an HTTP result. The class attribute lets read-only
 * holders of the work-orders permission call the reads, while create, update and delete also
 * require ReadWrite. Each write action reads the current user first and passes it to the
 * repository together with the keys or payload.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.RENRIZA.WorkOrderRoutingDALROREL;

/// <summary>
/// The ReadOnly requirement applies to every action in the class, and the write actions add a
/// ReadWrite requirement on top of it.
/// </summary>
[Route("api/renriza/WorkOrderRoutingAlternative")]
[Tags("Work Order Operation Alternative")]
[RequirePermission("work-orders", AccessLevel.ReadOnly)]
public class WorkOrderRoutingAlternativeController : BaseODataController
{
    /// <summary>
    /// The same repository interface is also injected into the parallel and tool controllers, so
    /// one repository serves all three kinds of routing record.
    /// </summary>
    private readonly IWorkOrderRoutingDALRORELRepository dalrorelRepository;

    public WorkOrderRoutingAlternativeController(IWorkOrderRoutingDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderRoutingAlternativeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WorkOrderRoutingAlternativeDto>> Get()
    {
        return Ok(dalrorelRepository.GetAlternativeResources());
    }

    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyAlternativePositionId}")]
    [ProducesResponseType(typeof(WorkOrderRoutingAlternativeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingAlternativeDto>> Get(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyPosId, [FromRoute] int keyAlternativePositionId)
    {
        // A null result means no record matched all four keys together.
        var dto = await dalrorelRepository.GetAlternativeAsync(keyDocEntry, keyLineNumber, keyPosId, keyAlternativePositionId);
        // The 404 body names the entity and repeats every key it was given, for example DocEntry
        // 15, LineNumber 2, PosId 10, AlternativePositionId 1.
        if (dto is null) return RENRIZANotFound("Work Order Operation Alternative", ("DocEntry", keyDocEntry), ("LineNumber", keyLineNumber), ("PosId", keyPosId), ("AlternativePositionId", keyAlternativePositionId));
        return Ok(dto);
    }

    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(WorkOrderRoutingAlternativeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<WorkOrderRoutingAlternativeDto>> Post([FromBody] WorkOrderRoutingAlternativeDto dto)
    {
        // The caller's identity is read before the repository call so that it can go to the
        // repository along with the new record.
        var currentUser = GetCurrentUser();
        var created = await dalrorelRepository.CreateAlternativeAsync(dto, currentUser);
        // The Location link uses the keys of the returned record rather than the request body, so
        // any key set during creation appears in it. The anonymous property names must match the
        // keyed Get route parameters; for example, keys 15, 2, 10 and 1 give
        // api/renriza/WorkOrderRoutingAlternative/15/2/10/1.
        return CreatedAtAction(nameof(Get), new { keyDocEntry = created.DocEntry, keyLineNumber = created.LineNumber, keyPosId = created.PosId, keyAlternativePositionId = created.AlternativePositionId }, created);
    }

    [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyAlternativePositionId}")]
    [RequirePermission("work-orders", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(WorkOrderRoutingAlternativeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingAlternativeDto>> Put(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyPosId, [FromRoute] int keyAlternativePositionId, [FromBody] WorkOrderRoutingAlternativeDto dto)
    {
        var currentUser = GetCurrentUser();
        // The route keys and the body both go to the repository, and this method does not check
        // that they agree. The response carries the repository's returned record, not the request
        // body.
        var updated = await dalrorelRepository.UpdateAlternativeAsync(keyDocEntry, keyLineNumber, keyPosId, keyAlternativePositionId, dto, currentUser);
        return Ok(updated);
    }

    [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyAlternativePositionId}")]
    [RequirePermission("work-orders", AccessLevel.ReadWrite)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] int keyPosId, [FromRoute] int keyAlternativePositionId)
    {
        var currentUser = GetCurrentUser();
        // No existence check is made here. As soon as this call completes without throwing, the
        // action answers 204 with an empty body.
        await dalrorelRepository.DeleteAsync(keyDocEntry, keyLineNumber, keyPosId, keyAlternativePositionId, currentUser);
        return NoContent();
    }
}
