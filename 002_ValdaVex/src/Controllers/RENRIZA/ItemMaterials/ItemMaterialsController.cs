/*
 * Manages bill-of-materials lines, each keyed by an item code plus a position id. Reads use two
 * GET routes: a full listing and a lookup of a single line by key. Create, update, delete and
 * renumber each fetch the current user's name and pass it to the repository along with the keys,
 * and the repository does the actual work. The class requires View on "items", and every write
 * action adds an Edit requirement on the same permission.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemMaterials;

/// <summary>
/// Writable controller for Bill of Materials (BOM) line items
/// </summary>
[Route("api/renriza/ItemMaterials")]
[Tags("Item Materials")]
[RequirePermission("items", AccessLevel.View)]
public class ItemMaterialsController : BaseODataController
{
    private readonly IItemMaterialsRepository itemMaterialsRepository;

    public ItemMaterialsController(IItemMaterialsRepository itemMaterialsRepository)
    {
        this.itemMaterialsRepository = itemMaterialsRepository;
    }

    /// <summary>
    /// Get all ItemMaterials
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemMaterialDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ItemMaterialDto>> Get()
    {
        return Ok(itemMaterialsRepository.Get());
    }

    /// <summary>
    /// Get a specific ItemMaterial by ItemCode and PositionId
    /// </summary>
    [HttpGet("{keyItemCode}/{keyPositionId}")]
    [ProducesResponseType(typeof(ItemMaterialDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ItemMaterialDto>> Get([FromRoute] string keyItemCode, [FromRoute] int keyPositionId)
    {
        // Both route segments form the key, so GET api/renriza/ItemMaterials/A100/20 looks up item
        // "A100" at position 20.
        var item = await itemMaterialsRepository.GetByKeyAsync(keyItemCode, keyPositionId);
        if (item == null)
            return RENRIZANotFound("ITEM_BOM_LINE", keyItemCode, keyPositionId);

        return Ok(item);
    }

    /// <summary>
    /// Create a new ItemMaterial (BOM line)
    /// </summary>
    [HttpPost]
    [RequirePermission("items", AccessLevel.Edit)]
    [ProducesResponseType(typeof(ItemMaterialDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<ItemMaterialDto>> Post(
        [FromBody] ItemMaterialDto dto,
        [FromQuery] int? insertAfterPositionId = null)
    {
        var userName = GetCurrentUser();
        // insertAfterPositionId comes from the query string and is null when omitted. It is passed
        // to CreateAsync unchanged, so where the new line goes is left to the repository.
        var result = await itemMaterialsRepository.CreateAsync(dto, userName, insertAfterPositionId);
        // The Location route values come from the created result rather than the request body, so
        // the URL points at the position the line actually received. The two route values select
        // the keyed Get overload.
        return CreatedAtAction(nameof(Get), new { keyItemCode = result.ItemCode, keyPositionId = result.PositionId }, result);
    }

    /// <summary>
    /// Update an existing ItemMaterial
    /// </summary>
    [HttpPut("{keyItemCode}/{keyPositionId}")]
    [RequirePermission("items", AccessLevel.Edit)]
    [ProducesResponseType(typeof(ItemMaterialDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ItemMaterialDto>> Put(
        [FromRoute] string keyItemCode,
        [FromRoute] int keyPositionId,
        [FromBody] ItemMaterialDto dto)
    {
        var userName = GetCurrentUser();
        // No existence check comes before the update. The route keys identify the line, the body
        // supplies the new values, and the DTO the repository returns is sent back.
        var updated = await itemMaterialsRepository.UpdateAsync(keyItemCode, keyPositionId, dto, userName);
        return Ok(updated);
    }

    /// <summary>
    /// Delete a specific ItemMaterial
    /// </summary>
    [HttpDelete("{keyItemCode}/{keyPositionId}")]
    [RequirePermission("items", AccessLevel.Edit)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string keyItemCode, [FromRoute] int keyPositionId)
    {
        var userName = GetCurrentUser();
        await itemMaterialsRepository.DeleteAsync(keyItemCode, keyPositionId, userName);
        // The 204 is returned once DeleteAsync completes, and nothing is read back after the
        // removal.
        return NoContent();
    }

    /// <summary>
    /// Renumber all ItemMaterials for an item with standard spacing
    /// </summary>
    [HttpPost("{keyItemCode}/Renumber")]
    [RequirePermission("items", AccessLevel.Edit)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Renumber([FromRoute] string keyItemCode)
    {
        var userName = GetCurrentUser();
        // Renumbering covers every line of the item named in the route. It is a POST to a
        // sub-route and returns no body.
        await itemMaterialsRepository.RenumberAsync(keyItemCode, userName);
        return NoContent();
    }
}
