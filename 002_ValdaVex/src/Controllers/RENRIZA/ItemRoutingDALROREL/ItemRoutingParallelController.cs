/*
 * Mirrors the alternative-resource controller for parallel-resource records, which are keyed by
 * item code, position id and parallel position id, and sends every call to the same injected
 * routing repository. Every endpoint falls under the class-wide Read requirement on
 * `routing-headers`, and create, update and delete each add a Write requirement on that key. Each
 * mutating endpoint resolves the current user before it calls the repository, and the controller
 * keeps no state of its own beyond that repository.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemRoutingDALROREL;

/// <summary>
/// RENRIZA Parallel Resource controller — dynamic ERP enforcement: every endpoint requires the
/// `routing-headers` permission key.
/// </summary>
[Route("api/renriza/ItemRoutingParallel")]
[Tags("Item Routing Parallel")]
[RequirePermission("routing-headers", AccessLevel.Read)]
public class ItemRoutingParallelController(IItemRoutingDALRORELRepository dalrorelRepository) : BaseODataController
{
    /// <summary>
    /// Returns the repository's parallel-resource queryable unmaterialized; serialization
    /// enumerates it.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemRoutingParallelDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ItemRoutingParallelDto>> Get()
        => Ok(dalrorelRepository.GetParallelResources());

    [HttpGet("{keyItemCode}/{keyPositionId}/{keyParallelPositionId}")]
    [ProducesResponseType(typeof(ItemRoutingParallelDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ItemRoutingParallelDto>> Get(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyParallelPositionId)
    {
        // The lookup needs all three keys; a null result means no parallel record matches them.
        var dto = await dalrorelRepository.GetParallelAsync(keyItemCode, keyPositionId, keyParallelPositionId);
        // A miss returns a not-found response that lists each key by name; a hit returns the DTO
        // with 200.
        return dto == null
            ? RENRIZANotFound("Item Routing Parallel",
                new("ItemCode", keyItemCode),
                new("PositionId", keyPositionId),
                new("ParallelPositionId", keyParallelPositionId))
            : Ok(dto);
    }

    [HttpPost]
    [RequirePermission("routing-headers", AccessLevel.Write)]
    [ProducesResponseType(typeof(ItemRoutingParallelDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<ItemRoutingParallelDto>> Post([FromBody] ItemRoutingParallelDto dto)
    {
        var user = GetCurrentUser();
        // The created DTO returned by the repository, not the request body, supplies the keys for
        // the Location link.
        var created = await dalrorelRepository.CreateParallelAsync(dto, user);
        // These property names must equal the keyed Get's route parameter names; e.g. ItemCode
        // A100, PositionId 10, ParallelPositionId 3 gives a Location ending in
        // ItemRoutingParallel/A100/10/3.
        return CreatedAtAction(nameof(Get), new
        {
            keyItemCode = created.ItemCode,
            keyPositionId = created.PositionId,
            keyParallelPositionId = created.ParallelPositionId
        }, created);
    }

    [HttpPut("{keyItemCode}/{keyPositionId}/{keyParallelPositionId}")]
    [RequirePermission("routing-headers", AccessLevel.Write)]
    [ProducesResponseType(typeof(ItemRoutingParallelDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ItemRoutingParallelDto>> Put(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyParallelPositionId,
        [FromBody] ItemRoutingParallelDto dto)
    {
        var user = GetCurrentUser();
        // The route keys select the record and the body holds the changes; the result is passed to
        // Ok unchecked.
        var updated = await dalrorelRepository.UpdateParallelAsync(keyItemCode, keyPositionId, keyParallelPositionId, dto, user);
        return Ok(updated);
    }

    [HttpDelete("{keyItemCode}/{keyPositionId}/{keyParallelPositionId}")]
    [RequirePermission("routing-headers", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyParallelPositionId)
    {
        var user = GetCurrentUser();
        // Uses the same repository DeleteAsync as the alternative controller, passing the parallel
        // position id as its third key; completion yields 204.
        await dalrorelRepository.DeleteAsync(keyItemCode, keyPositionId, keyParallelPositionId, user);
        return NoContent();
    }
}
