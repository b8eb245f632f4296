/*
 * Manages the material lines of an item, each addressed by ItemCode plus an integer PositionId.
 * Reads are a list query and a keyed lookup. Writes create, update and delete single lines and
 * renumber every line of one item, and all of them require Items Write permission. Each write
 * first reads the current user and hands it to the repository together with the keys, so all data
 * work happens in the repository.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemMaterials
{
    [Route("api/renriza/ItemMaterials")]
    [Tags("Item Materials")]
    [RequirePermission(Constants.Modules.Items, AccessLevel.Read)]
    public class ItemMaterialsController : BaseODataController
    {
        private readonly IItemMaterialsRepository _itemMaterialsRepository;

        public ItemMaterialsController(IItemMaterialsRepository itemMaterialsRepository)
        {
            _itemMaterialsRepository = itemMaterialsRepository;
        }

        /// <summary>
        /// Get all item materials
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ItemMaterialDto>), 200)]
        public ActionResult<IQueryable<ItemMaterialDto>> Get()
        {
            return Ok(_itemMaterialsRepository.Get());
        }

        /// <summary>
        /// Get an item material by key
        /// </summary>
        [HttpGet("{keyItemCode}/{keyPositionId}")]
        [ProducesResponseType(typeof(ItemMaterialDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ItemMaterialDto>> Get(
            [FromRoute] string keyItemCode, [FromRoute] int keyPositionId)
        {
            // A null from GetByKeyAsync is turned into the shared not-found response carrying both
            // key parts.
            var result = await _itemMaterialsRepository.GetByKeyAsync(keyItemCode, keyPositionId);
            if (result == null)
                return RENRIZANotFound("Item Material", ("ItemCode", keyItemCode), ("PositionId", keyPositionId));
            return Ok(result);
        }

        /// <summary>
        /// Create an item material. Optionally specify insertAfterPositionId to insert after that position.
        /// </summary>
        [HttpPost]
        [RequirePermission(Constants.Modules.Items, AccessLevel.Write)]
        [ProducesResponseType(typeof(ItemMaterialDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        public async Task<ActionResult<ItemMaterialDto>> Post(
            [FromBody] ItemMaterialDto dto,
            [FromQuery] int? insertAfterPositionId = null)
        {
            var user = GetCurrentUser();
            // insertAfterPositionId is null when the query string omits it. It is passed through
            // so the repository can place the new line after that position.
            var result = await _itemMaterialsRepository.CreateAsync(dto, user, insertAfterPositionId);
            // The Location uses the ItemCode and PositionId from the returned result rather than
            // the request body, so it reflects the position the repository assigned. For example,
            // a result with ItemCode A100 at position 30 gives api/renriza/ItemMaterials/A100/30.
            return CreatedAtAction(nameof(Get), new { keyItemCode = result.ItemCode, keyPositionId = result.PositionId }, result);
        }

        /// <summary>
        /// Update an item material
        /// </summary>
        [HttpPut("{keyItemCode}/{keyPositionId}")]
        [RequirePermission(Constants.Modules.Items, AccessLevel.Write)]
        [ProducesResponseType(typeof(ItemMaterialDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ItemMaterialDto>> Put(
            [FromRoute] string keyItemCode, [FromRoute] int keyPositionId,
            [FromBody] ItemMaterialDto dto)
        {
            var user = GetCurrentUser();
            // The route keys identify the line to change and the body carries the new values; no
            // lookup happens before the repository call.
            var result = await _itemMaterialsRepository.UpdateAsync(keyItemCode, keyPositionId, dto, user);
            return Ok(result);
        }

        /// <summary>
        /// Delete an item material
        /// </summary>
        [HttpDelete("{keyItemCode}/{keyPositionId}")]
        [RequirePermission(Constants.Modules.Items, AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete(
            [FromRoute] string keyItemCode, [FromRoute] int keyPositionId)
        {
            var user = GetCurrentUser();
            // Unlike the delete actions in the other controllers, this one passes the current user
            // to the repository.
            await _itemMaterialsRepository.DeleteAsync(keyItemCode, keyPositionId, user);
            return NoContent();
        }

        /// <summary>
        /// Renumber all positions for an item.
        /// </summary>
        [HttpPost("{keyItemCode}/Renumber")]
        [RequirePermission(Constants.Modules.Items, AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Renumber([FromRoute] string keyItemCode)
        {
            var user = GetCurrentUser();
            // Only the item code is routed, so the repository call covers every position of that
            // item. Nothing beyond 204 is returned once it completes.
            await _itemMaterialsRepository.RenumberAsync(keyItemCode, user);
            return NoContent();
        }
    }
}
