/*
 * Serves item versions keyed by item code plus version, and a read-only list of version statuses,
 * by passing each request straight to the injected IItemVersionsRepository. The class-level
 * attribute asks for read access on "items", and the create, update and delete actions each add a
 * write requirement on the same area. The single-record Get and Put carry an OptimisticConcurrency
 * attribute naming the item-version table and both route keys. Neither controller keeps state
 * beyond the injected repository.
 */
namespace ValdaVex.Controllers.RENRIZA.ItemVersions
{
    using ValdaVex.Infrastructure.Authorization;
    using ValdaVex.Infrastructure.Filters;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Http;
    using BeasBusiness.Models.Item.ItemVersion;
    using BeasBusiness.Models.Permission;
    using BeasBusiness.Services.Repositories.Entities;

    /// <summary>
    /// Read access on "items" covers every action; the write actions below stack a second
    /// RequirePermission for write access on the same area.
    /// </summary>
    [Route("api/renriza/ItemVersions")]
    [Tags("Item Versions")]
    [RequirePermission("items", AccessLevel.Read)]
    public class ItemVersionsController : BaseODataController
    {
        private readonly IItemVersionsRepository itemVersionsService;

        public ItemVersionsController(IItemVersionsRepository itemVersionsService)
        {
            this.itemVersionsService = itemVersionsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ItemVersionDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<ItemVersionDto>> Get()
        {
            return Ok(itemVersionsService.Get());
        }

        [HttpGet("{keyItemCode}/{keyVersion}")]
        [OptimisticConcurrency("BEAS_ITEM_VERSION", "keyItemCode", "keyVersion")]
        [ProducesResponseType(typeof(ItemVersionDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<ItemVersionDto>> Get(
            [FromRoute] string keyItemCode,
            [FromRoute] string keyVersion)
        {
            var result = await itemVersionsService.GetByKeyAsync(keyItemCode, keyVersion);
            // A null from the repository means no row matched both keys; RENRIZANotFound gets the
            // entity tag and both key parts to build the 404 body.
            if (result == null) return RENRIZANotFound("ITEM_VERSION", keyItemCode, keyVersion);

            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("items", AccessLevel.Write)]
        [ProducesResponseType(typeof(ItemVersionDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<ItemVersionDto>> Post([FromBody] ItemVersionDto dto)
        {
            // The Location header is built from the record CreateAsync returns, not from the
            // posted dto, so the client is pointed at the stored ItemCode and Version.
            var created = await itemVersionsService.CreateAsync(dto);
            // nameof(Get) names both overloads; the anonymous object's keyItemCode and keyVersion
            // match the keyed overload's route parameters, which is what lets the link resolve.
            return CreatedAtAction(nameof(Get), new { keyItemCode = created.ItemCode, keyVersion = created.Version }, created);
        }

        [HttpPut("{keyItemCode}/{keyVersion}")]
        [RequirePermission("items", AccessLevel.Write)]
        [OptimisticConcurrency("BEAS_ITEM_VERSION", "keyItemCode", "keyVersion")]
        [ProducesResponseType(typeof(ItemVersionDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<ItemVersionDto>> Put(
            [FromRoute] string keyItemCode,
            [FromRoute] string keyVersion,
            [FromBody] ItemVersionDto dto)
        {
            // The route keys go to UpdateAsync separately from the body, and the response is
            // whatever UpdateAsync returns.
            var updated = await itemVersionsService.UpdateAsync(keyItemCode, keyVersion, dto);
            return Ok(updated);
        }

        [HttpDelete("{keyItemCode}/{keyVersion}")]
        [RequirePermission("items", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult> Delete(
            [FromRoute] string keyItemCode,
            [FromRoute] string keyVersion)
        {
            // Nothing is inspected here; 204 is returned whenever DeleteAsync completes without
            // throwing.
            await itemVersionsService.DeleteAsync(keyItemCode, keyVersion);
            return NoContent();
        }
    }

    /// <summary>
    /// A separate route for the status lookup, using the same repository interface and the same
    /// read permission as item versions.
    /// </summary>
    [Route("api/renriza/ItemVersionStatuses")]
    [Tags("Item Versions")]
    [RequirePermission("items", AccessLevel.Read)]
    public class ItemVersionStatusesController : BaseODataController
    {
        private readonly IItemVersionsRepository itemVersionsService;

        public ItemVersionStatusesController(IItemVersionsRepository itemVersionsService)
        {
            this.itemVersionsService = itemVersionsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ItemVersionStatusDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<ItemVersionStatusDto>> Get()
        {
            // Returns the GetStatuses query unmaterialized, in the same way as the item-version
            // list.
            return Ok(itemVersionsService.GetStatuses());
        }
    }
}
