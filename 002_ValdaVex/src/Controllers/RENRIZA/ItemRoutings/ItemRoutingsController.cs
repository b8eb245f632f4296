/*
 * Serves item routing positions keyed by item code and position id: a list, a keyed read, create
 * with an optional insertion point, update, delete, and a renumber that takes only an item code.
 * Reads need Read access to "routing-headers", and writes are marked with Write and pass the
 * current user name to the repository. The keyed GET and PUT serialize through JsonResult with
 * RenrizaJsonOptions.PascalCase, while the list and POST go through the default output formatting.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Controllers.RENRIZA.ItemRoutings;

[Route("api/renriza/ItemRoutings")]
[Tags("Item Routings")]
[RequirePermission("routing-headers", AccessLevel.Read)] // Read = 1
public class ItemRoutingsController : BaseODataController
{
    private readonly IItemRoutingsRepository itemRoutingsRepository;

    public ItemRoutingsController(IItemRoutingsRepository itemRoutingsRepository)
    {
        this.itemRoutingsRepository = itemRoutingsRepository;
    }

    /// <summary>
    /// The repository query is returned inside Ok without being run here.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemRoutingDto>), 200)]
    public ActionResult<IQueryable<ItemRoutingDto>> Get()
        => Ok(itemRoutingsRepository.Get());

    [HttpGet("{keyItemCode}/{keyPositionId}")]
    [ProducesResponseType(typeof(ItemRoutingDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ItemRoutingDto>> Get(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId)
    {
        // A null result means no routing exists for this item and position; the not-found helper
        // gets an entity code and both raw key values.
        var result = await itemRoutingsRepository.GetByKeyAsync(keyItemCode, keyPositionId);
        if (result is null)
            return RENRIZANotFound("ITEM_ROUTING", keyItemCode, keyPositionId);
        // Because JsonResult bypasses the configured output formatter, this body is written with
        // the PascalCase options.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("routing-headers", AccessLevel.Write)] // Write = 2
    [ProducesResponseType(typeof(ItemRoutingDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<ActionResult<ItemRoutingDto>> Post(
        [FromBody] ItemRoutingDto dto,
        [FromQuery] int? insertAfterPositionId = null)
    {
        // The ! only suppresses the nullable warning; no check happens before the repository call.
        var userName = GetCurrentUser()!;
        // insertAfterPositionId is an optional query value; when the caller leaves it out, null is
        // what reaches CreateAsync.
        var result = await itemRoutingsRepository.CreateAsync(dto, userName, insertAfterPositionId);
        // The Location keys come from the returned DTO. This 201 body is written with the default
        // formatter, not the PascalCase options.
        return CreatedAtAction(nameof(Get), new { keyItemCode = result.ItemCode, keyPositionId = result.PositionId }, result);
    }

    [HttpPut("{keyItemCode}/{keyPositionId}")]
    [RequirePermission("routing-headers", AccessLevel.Write)] // Write = 2
    [ProducesResponseType(typeof(ItemRoutingDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ItemRoutingDto>> Put(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromBody] ItemRoutingDto dto)
    {
        var userName = GetCurrentUser()!;
        // The route keys select the routing and the body holds the new values; the result is
        // serialized with the same PascalCase options as the keyed GET.
        var result = await itemRoutingsRepository.UpdateAsync(keyItemCode, keyPositionId, dto, userName);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{keyItemCode}/{keyPositionId}")]
    [RequirePermission("routing-headers", AccessLevel.Write)] // Write = 2
    [ProducesResponseType(204)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId)
    {
        var userName = GetCurrentUser()!;
        // Answers 204 once the repository delete completes, with no lookup here first.
        await itemRoutingsRepository.DeleteAsync(keyItemCode, keyPositionId, userName);
        return NoContent();
    }

    /// <summary>
    /// The route carries no position id, so the repository call acts on the item as a whole; only
    /// the item code and user name are passed to it.
    /// </summary>
    [HttpPost("{keyItemCode}/Renumber")]
    [RequirePermission("routing-headers", AccessLevel.Write)] // Write = 2
    [ProducesResponseType(204)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Renumber([FromRoute] string keyItemCode)
    {
        var userName = GetCurrentUser()!;
        await itemRoutingsRepository.RenumberAsync(keyItemCode, userName);
        return NoContent();
    }
}
