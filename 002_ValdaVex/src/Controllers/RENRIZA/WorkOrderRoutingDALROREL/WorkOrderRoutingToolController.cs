/*
 * Exposes HTTP endpoints for the tools allocated to a work order operation, and passes every
 * request straight to the IWorkOrderRoutingDALRORELRepository given to the constructor. The class
 * attribute requires read access to work-orders, and Post, Put and Delete each add a write-level
 * requirement. The four route segments are bound as integers and forwarded in the order DocEntry,
 * LineNumber, PosId, ToolPositionId. Each write action first gets the caller from GetCurrentUser
 * and hands it to the repository together with the keys or the body.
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
/// Tools allocated to a work order operation. Composite key
/// (DocEntry, LineNumber, PosId, ToolPositionId).
/// </summary>
[Route("api/renriza/WorkOrderRoutingTool")]
[Tags("Work Order Operation Tool")]
[RequirePermission("work-orders", AccessLevel.Read)]
public class WorkOrderRoutingToolController : BaseODataController
{
    /// <summary>
    /// Every action uses this repository, and the controller holds no other state.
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
        // The repository's queryable is returned without being materialized here, so rows are read
        // only when the response is serialized.
        return Ok(dalrorelRepository.GetTools());
    }

    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyToolPositionId}")]
    [ProducesResponseType(typeof(WorkOrderRoutingToolDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingToolDto>> Get(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId,
        [FromRoute] int keyToolPositionId)
    {
        // Example: GET api/renriza/WorkOrderRoutingTool/10/2/30/1 binds keyDocEntry 10,
        // keyLineNumber 2, keyPosId 30 and keyToolPositionId 1, and those four values select a
        // single tool row.
        var dto = await dalrorelRepository.GetToolAsync(keyDocEntry, keyLineNumber, keyPosId, keyToolPositionId);
        if (dto is null)
        {
            // A null from the repository becomes the not-found result, which carries the resource
            // code and all four key values in route order.
            return RENRIZANotFound("WORK_ORDER_OPERATION_RESOURCE", keyDocEntry, keyLineNumber, keyPosId, keyToolPositionId);
        }
        return Ok(dto);
    }

    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderRoutingToolDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<WorkOrderRoutingToolDto>> Post([FromBody] WorkOrderRoutingToolDto dto)
    {
        var user = GetCurrentUser();
        var created = await dalrorelRepository.CreateToolAsync(dto, user);
        // The location targets the keyed Get through its four route values, which are taken from
        // the object the repository returned rather than from the request body.
        return CreatedAtAction(nameof(Get), new
        {
            keyDocEntry = created.DocEntry,
            keyLineNumber = created.LineNumber,
            keyPosId = created.PosId,
            keyToolPositionId = created.ToolPositionId
        }, created);
    }

    [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyToolPositionId}")]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(typeof(WorkOrderRoutingToolDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WorkOrderRoutingToolDto>> Put(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId,
        [FromRoute] int keyToolPositionId,
        [FromBody] WorkOrderRoutingToolDto dto)
    {
        var user = GetCurrentUser();
        // The row is located by the route keys, which are passed separately from the body DTO, and
        // the repository's returned object is what goes back to the client.
        var updated = await dalrorelRepository.UpdateToolAsync(keyDocEntry, keyLineNumber, keyPosId, keyToolPositionId, dto, user);
        return Ok(updated);
    }

    [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyPosId}/{keyToolPositionId}")]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromRoute] int keyDocEntry,
        [FromRoute] int keyLineNumber,
        [FromRoute] int keyPosId,
        [FromRoute] int keyToolPositionId)
    {
        var user = GetCurrentUser();
        // When the call completes, the response is 204 with no body.
        await dalrorelRepository.DeleteAsync(keyDocEntry, keyLineNumber, keyPosId, keyToolPositionId, user);
        return NoContent();
    }
}
