/*
 * Exposes HTTP endpoints to create, read, update and delete item routing alternative-resource
 * records, each addressed by item code, position id and alternative position id, and forwards
 * every operation to the injected routing repository. Every endpoint falls under the class-wide
 * Read requirement on `routing-headers`, and create, update and delete each carry their own Write
 * requirement on the same key. Each mutating endpoint first fetches the current user and passes it
 * to the repository along with the data. The controller keeps no state besides the repository
 * reference.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemRoutingDALROREL;

/// <summary>
/// RENRIZA Alternative Resource controller — enforcement: every endpoint requires the `routing-headers`
/// permission key.
/// </summary>
[Route("api/renriza/ItemRoutingAlternative")]
[Tags("Item Routing Alternative")]
[RequirePermission("routing-headers", AccessLevel.Read)]
public class ItemRoutingAlternativeController(IItemRoutingDALRORELRepository dalrorelRepository) : BaseODataController
{
    /// <summary>
    /// Hands the repository's queryable to Ok without materializing it, so its rows are enumerated
    /// only when the response is serialized.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemRoutingAlternativeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ItemRoutingAlternativeDto>> Get()
        => Ok(dalrorelRepository.GetAlternativeResources());

    [HttpGet("{keyItemCode}/{keyPositionId}/{keyAlternativePositionId}")]
    [ProducesResponseType(typeof(ItemRoutingAlternativeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ItemRoutingAlternativeDto>> Get(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyAlternativePositionId)
    {
        // A null result means no alternative record matches all three route keys together.
        var dto = await dalrorelRepository.GetAlternativeAsync(keyItemCode, keyPositionId, keyAlternativePositionId);
        // On a miss, each key goes in as a name/value pair so the not-found response names the
        // exact record requested; otherwise the DTO comes back with 200.
        return dto == null
            ? RENRIZANotFound("Item Routing Alternative",
                new("ItemCode", keyItemCode),
                new("PositionId", keyPositionId),
                new("AlternativePositionId", keyAlternativePositionId))
            : Ok(dto);
    }

    [HttpPost]
    [RequirePermission("routing-headers", AccessLevel.Write)]
    [ProducesResponseType(typeof(ItemRoutingAlternativeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<ItemRoutingAlternativeDto>> Post([FromBody] ItemRoutingAlternativeDto dto)
    {
        var user = GetCurrentUser();
        // The keys below come from the repository's returned DTO, not the posted one, so any
        // values the repository assigns are the ones the client sees.
        var created = await dalrorelRepository.CreateAlternativeAsync(dto, user);
        // The anonymous object's property names must match the keyed Get's route parameters, or
        // the Location link cannot be built; e.g. ItemCode A100, PositionId 10,
        // AlternativePositionId 2 gives a Location ending in ItemRoutingAlternative/A100/10/2.
        return CreatedAtAction(nameof(Get), new
        {
            keyItemCode = created.ItemCode,
            keyPositionId = created.PositionId,
            keyAlternativePositionId = created.AlternativePositionId
        }, created);
    }

    [HttpPut("{keyItemCode}/{keyPositionId}/{keyAlternativePositionId}")]
    [RequirePermission("routing-headers", AccessLevel.Write)]
    [ProducesResponseType(typeof(ItemRoutingAlternativeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ItemRoutingAlternativeDto>> Put(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyAlternativePositionId,
        [FromBody] ItemRoutingAlternativeDto dto)
    {
        var user = GetCurrentUser();
        // The route keys pick the target record and the body supplies the new values; the
        // repository's result is returned with 200 as-is, with no null check here.
        var updated = await dalrorelRepository.UpdateAlternativeAsync(keyItemCode, keyPositionId, keyAlternativePositionId, dto, user);
        return Ok(updated);
    }

    [HttpDelete("{keyItemCode}/{keyPositionId}/{keyAlternativePositionId}")]
    [RequirePermission("routing-headers", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyAlternativePositionId)
    {
        var user = GetCurrentUser();
        // The three route keys and the user go to the repository's DeleteAsync; once it completes,
        // the endpoint answers 204 with no body.
        await dalrorelRepository.DeleteAsync(keyItemCode, keyPositionId, keyAlternativePositionId, user);
        return NoContent();
    }
}
