/*
 * Serves create, read, update and delete for item routing tools, each addressed by a three-part
 * key of item code, position id and tool position id. Reads need Read access to "routing-headers";
 * POST, PUT and DELETE are marked with Write as well. Each write takes the current user name and
 * passes it with the keys to the DALROREL repository, which does all the data work. Only the keyed
 * GET checks for a missing row itself; PUT and DELETE call the repository directly.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Controllers.RENRIZA.ItemRoutingDALROREL;

[Route("api/renriza/ItemRoutingTool")]
[Tags("Item Routing Tool")]
[RequirePermission("routing-headers", AccessLevel.Read)] // Read = 1
public class ItemRoutingToolController : BaseODataController
{
    private readonly IItemRoutingDALRORELRepository dalrorelRepository;

    public ItemRoutingToolController(IItemRoutingDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemRoutingToolDto>), 200)]
    public ActionResult<IQueryable<ItemRoutingToolDto>> Get()
        => Ok(dalrorelRepository.GetTools());

    /// <summary>
    /// The three route segment names must match the anonymous object built in Post, or the Location
    /// link for a new tool cannot be generated.
    /// </summary>
    [HttpGet("{keyItemCode}/{keyPositionId}/{keyToolPositionId}")]
    [ProducesResponseType(typeof(ItemRoutingToolDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ItemRoutingToolDto>> Get(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyToolPositionId)
    {
        var result = await dalrorelRepository.GetToolAsync(keyItemCode, keyPositionId, keyToolPositionId);
        // A null from the repository means no tool has this key; the not-found response names the
        // entity and echoes each key part with a label.
        if (result is null)
            return RENRIZANotFound("Item Routing Tool", ("ItemCode", keyItemCode), ("PositionId", keyPositionId), ("ToolPositionId", keyToolPositionId));
        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("routing-headers", AccessLevel.Write)] // Write = 2
    [ProducesResponseType(typeof(ItemRoutingToolDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<ActionResult<ItemRoutingToolDto>> Post([FromBody] ItemRoutingToolDto dto)
    {
        // The ! only suppresses the nullable warning; the user name is passed on as is, with no
        // check here.
        var userName = GetCurrentUser()!;
        var result = await dalrorelRepository.CreateToolAsync(dto, userName);
        // The Location route values come from the returned DTO, not the request body, so the link
        // uses whatever keys the repository returned.
        return CreatedAtAction(nameof(Get), new { keyItemCode = result.ItemCode, keyPositionId = result.PositionId, keyToolPositionId = result.ToolPositionId }, result);
    }

    [HttpPut("{keyItemCode}/{keyPositionId}/{keyToolPositionId}")]
    [RequirePermission("routing-headers", AccessLevel.Write)] // Write = 2
    [ProducesResponseType(typeof(ItemRoutingToolDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ItemRoutingToolDto>> Put(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyToolPositionId,
        [FromBody] ItemRoutingToolDto dto)
    {
        var userName = GetCurrentUser()!;
        // The route keys pick the row to change, while the body carries the new values.
        var result = await dalrorelRepository.UpdateToolAsync(keyItemCode, keyPositionId, keyToolPositionId, dto, userName);
        return Ok(result);
    }

    [HttpDelete("{keyItemCode}/{keyPositionId}/{keyToolPositionId}")]
    [RequirePermission("routing-headers", AccessLevel.Write)] // Write = 2
    [ProducesResponseType(204)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyToolPositionId)
    {
        var userName = GetCurrentUser()!;
        // The response is 204 with no body once the repository call completes.
        await dalrorelRepository.DeleteAsync(keyItemCode, keyPositionId, keyToolPositionId, userName);
        return NoContent();
    }
}
