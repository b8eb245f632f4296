/*
 * Exposes HTTP endpoints for the utility zones allocated to a work order operation, with the same
 * shape as the tool endpoints: a queryable list, a keyed read, create, update and delete. Each
 * action delegates to one injected IWorkOrderRoutingDALRORELRepository. Read access to work-orders
 * comes from the class attribute, and every changing action adds the write level. The composite
 * key arrives as four integer route segments and is forwarded in the order DocEntry, LineNumber,
 * PosId, UtilityPositionId, and write actions also pass the user returned by GetCurrentUser.
 */
using System.Linq;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderRoutingDALROREL;

/// <summary>
/// Utility zones allocated to a work order operation. Composite key
/// (DocEntry, LineNumber, PosId, UtilityPositionId).
/// </summary>
[Route("api/renriza/WorkOrderRoutingUtility")]
[Tags("Work Order Operation Utility")]
[RequirePermission("work-orders", AccessLevel.Read)]
public class WorkOrderRoutingUtilityController : BaseODataController
{
    /// <summary>
    /// The repository is injected once and shared by all actions, and no other state is kept
    /// between calls.
    /// </summary>
    private readonly IWorkOrderRoutingDALRORELRepository dalrorelRepository;

    public WorkOrderRoutingUtilityController(IWorkOrderRoutingDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderRoutingUtilityDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WorkOrderRoutingUtilityDto>> Get()
    {
        // The queryable from GetUtilities is handed to Ok as it is, so enumeration happens during
        // response serialization.
        return Ok(dalrorelRepository.GetUtilities());
    }

    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyUtilityPositionId}")]
    [ProducesResponseType(typeof(WorkOrderRoutingUtilityDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingUtilityDto>> Get(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId,
        [FromRoute] int keyUtilityPositionId)
    {
        // Example: GET api/renriza/WorkOrderRoutingUtility/10/2/30/4 looks up DocEntry 10,
        // LineNumber 2, PosId 30 and UtilityPositionId 4.
        var dto = await dalrorelRepository.GetUtilityAsync(keyDocEntry, keyLineNumber, keyPosId, keyUtilityPositionId);
        if (dto is null)
        {
            // When no row matches, the not-found result receives the resource code and the four
            // key values in the same order as the route.
            return RENRIZANotFound("WORK_ORDER_OPERATION_RESOURCE", keyDocEntry, keyLineNumber, keyPosId, keyUtilityPositionId);
        }
        return Ok(dto);
    }

    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderRoutingUtilityDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<WorkOrderRoutingUtilityDto>> Post([FromBody] WorkOrderRoutingUtilityDto dto)
    {
        var user = GetCurrentUser();
        var created = await dalrorelRepository.CreateUtilityAsync(dto, user);
        // The anonymous object's property names equal the keyed Get's parameter names, so the
        // location is built from the created row's four key values.
        return CreatedAtAction(nameof(Get), new
        {
            keyDocEntry = created.DocEntry,
            keyLineNumber = created.LineNumber,
            keyPosId = created.PosId,
            keyUtilityPositionId = created.UtilityPositionId
        }, created);
    }

    [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyUtilityPositionId}")]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderRoutingUtilityDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingUtilityDto>> Put(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId,
        [FromRoute] int keyUtilityPositionId,
        [FromBody] WorkOrderRoutingUtilityDto dto)
    {
        var user = GetCurrentUser();
        // The route keys and the body DTO reach the repository as separate arguments, and the
        // response body is the repository's result rather than the submitted DTO.
        var updated = await dalrorelRepository.UpdateUtilityAsync(keyDocEntry, keyLineNumber, keyPosId, keyUtilityPositionId, dto, user);
        return Ok(updated);
    }

    [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyUtilityPositionId}")]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId,
        [FromRoute] int keyUtilityPositionId)
    {
        var user = GetCurrentUser();
        // On completion the action returns 204 with an empty body, and the user is passed along
        // with the four route keys.
        await dalrorelRepository.DeleteAsync(keyDocEntry, keyLineNumber, keyPosId, keyUtilityPositionId, user);
        return NoContent();
    }
}
