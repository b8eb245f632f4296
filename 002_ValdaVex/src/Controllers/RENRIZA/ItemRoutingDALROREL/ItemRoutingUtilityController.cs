/*
 * Handles item routing utilities the same way the tool controller handles tools: a list, a keyed
 * read, create, update and delete, with each row keyed by item code, position id and utility
 * position id. Reads need Read access to "routing-headers" and writes are marked with Write. Every
 * write passes the current user name, together with the keys and any body, to the DALROREL
 * repository.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Controllers.RENRIZA.ItemRoutingDALROREL;

[Route("api/renriza/ItemRoutingUtility")]
[Tags("Item Routing Utility")]
[RequirePermission("routing-headers", AccessLevel.Read)] // Read = 1
public class ItemRoutingUtilityController : BaseODataController
{
    private readonly IItemRoutingDALRORELRepository dalrorelRepository;

    public ItemRoutingUtilityController(IItemRoutingDALRORELRepository dalrorelRepository)
    {
        this.dalrorelRepository = dalrorelRepository;
    }

    /// <summary>
    /// Returns the utilities query unenumerated inside Ok, so it runs when the response is written.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemRoutingUtilityDto>), 200)]
    public ActionResult<IQueryable<ItemRoutingUtilityDto>> Get()
        => Ok(dalrorelRepository.GetUtilities());

    /// <summary>
    /// The route segment names must match those in the anonymous object built in Post, which is how
    /// CreatedAtAction finds this overload.
    /// </summary>
    [HttpGet("{keyItemCode}/{keyPositionId}/{keyUtilityPositionId}")]
    [ProducesResponseType(typeof(ItemRoutingUtilityDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ItemRoutingUtilityDto>> Get(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyUtilityPositionId)
    {
        var result = await dalrorelRepository.GetUtilityAsync(keyItemCode, keyPositionId, keyUtilityPositionId);
        // A null result means the key matched nothing. Here the not-found helper gets an entity
        // code followed by the three raw key values in order, with no labels.
        if (result is null)
            return RENRIZANotFound("ITEM_ROUTING_RESOURCE", keyItemCode, keyPositionId, keyUtilityPositionId);
        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("routing-headers", AccessLevel.Write)] // Write = 2
    [ProducesResponseType(typeof(ItemRoutingUtilityDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<ActionResult<ItemRoutingUtilityDto>> Post([FromBody] ItemRoutingUtilityDto dto)
    {
        // The ! only silences the nullable warning, so a null user name would reach the repository
        // unchanged.
        var userName = GetCurrentUser()!;
        var result = await dalrorelRepository.CreateUtilityAsync(dto, userName);
        // nameof(Get) covers both overloads, and these three route values select the keyed one.
        // They are read from the created DTO, so the link reflects the keys the repository
        // returned.
        return CreatedAtAction(nameof(Get),
            new { keyItemCode = result.ItemCode, keyPositionId = result.PositionId, keyUtilityPositionId = result.UtilityPositionId },
            result);
    }

    [HttpPut("{keyItemCode}/{keyPositionId}/{keyUtilityPositionId}")]
    [RequirePermission("routing-headers", AccessLevel.Write)] // Write = 2
    [ProducesResponseType(typeof(ItemRoutingUtilityDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ItemRoutingUtilityDto>> Put(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyUtilityPositionId,
        [FromBody] ItemRoutingUtilityDto dto)
    {
        var userName = GetCurrentUser()!;
        // The route identifies the row and the body supplies its new values; the repository's
        // result is echoed with 200.
        var result = await dalrorelRepository.UpdateUtilityAsync(keyItemCode, keyPositionId, keyUtilityPositionId, dto, userName);
        return Ok(result);
    }

    [HttpDelete("{keyItemCode}/{keyPositionId}/{keyUtilityPositionId}")]
    [RequirePermission("routing-headers", AccessLevel.Write)] // Write = 2
    [ProducesResponseType(204)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromRoute] int keyUtilityPositionId)
    {
        var userName = GetCurrentUser()!;
        // Passes the three keys and the user name to the repository, then answers 204 with no
        // body.
        await dalrorelRepository.DeleteAsync(keyItemCode, keyPositionId, keyUtilityPositionId, userName);
        return NoContent();
    }
}
