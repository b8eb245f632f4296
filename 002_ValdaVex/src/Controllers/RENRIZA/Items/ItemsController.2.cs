/*
 * Serves endpoints to create, read, update and delete items keyed by item code, plus a
 * quick-create path that needs only a code and a name. Reads go straight to the items repository.
 * Every write first gets a session id from the base controller's GetSapSessionId and passes it
 * with the data, and each write declares 502 Bad Gateway as a possible outcome. All endpoints
 * require Read on `items`, and each write also carries a Write requirement.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Items;

/// <summary>
/// RENRIZA Items controller — dynamic ERP enforcement: all-or-nothing.
/// GET: need ≥ Read; POST/PUT/DELETE: need ≥ Write.
/// </summary>
[Route("api/renriza/Items")]
[Tags("Items")]
[RequirePermission("items", AccessLevel.Read)]
public class ItemsController(IItemsRepository itemsService) : BaseODataController
{
    /// <summary>
    /// Returns the repository's item queryable unmaterialized; serialization enumerates it.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ItemDto>> Get()
        => Ok(itemsService.Get());

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(ItemDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ItemDto>> Get([FromRoute] string key)
    {
        // Single-key lookup by item code; a null result becomes a not-found response naming
        // ItemCode, otherwise the item comes back with 200.
        var result = await itemsService.GetByKeyAsync(key);
        return result == null
            ? RENRIZANotFound("Item", new("ItemCode", key))
            : Ok(result);
    }

    [HttpPost]
    [RequirePermission("items", AccessLevel.Write)]
    [ProducesResponseType(typeof(ItemDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult<ItemDto>> Post([FromBody] ItemDto dto)
    {
        var sessionId = GetSapSessionId();
        var result = await itemsService.CreateAsync(dto, sessionId);
        // Location is built from the item code the service returns, which must match the keyed
        // Get's `key` route parameter.
        return CreatedAtAction(nameof(Get), new { key = result.ItemCode }, result);
    }

    /// <summary>
    /// Quick-create an item with only ItemCode + ItemName filled.
    /// </summary>
    [HttpPost("quick")]
    [RequirePermission("items", AccessLevel.Write)]
    [ProducesResponseType(typeof(ItemDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult<ItemDto>> PostQuick([FromBody] ItemQuickCreateRequest request)
    {
        var sessionId = GetSapSessionId();
        // Trim is called directly on both fields, so each must be non-null; surrounding spaces are
        // dropped, e.g. " A100 " is created as "A100".
        var created = await itemsService.CreateQuickAsync(request.ItemCode.Trim(), request.ItemName.Trim(), sessionId);
        // The Location link uses the created item's stored code, not the raw request value.
        return CreatedAtAction(nameof(Get), new { key = created.ItemCode }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("items", AccessLevel.Write)]
    [ProducesResponseType(typeof(ItemDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult<ItemDto>> Put([FromRoute] string key, [FromBody] ItemDto dto)
    {
        var sessionId = GetSapSessionId();
        // The route key names the item and the body carries the changes; the service result is
        // returned with 200 without a null check.
        var result = await itemsService.UpdateAsync(key, dto, sessionId);
        return Ok(result);
    }

    [HttpDelete("{key}")]
    [RequirePermission("items", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        var sessionId = GetSapSessionId();
        // Only the key and the session id are needed; once the service call completes, the
        // endpoint answers 204.
        await itemsService.DeleteAsync(key, sessionId);
        return NoContent();
    }
}
