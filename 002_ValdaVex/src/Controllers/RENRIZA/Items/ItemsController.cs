/*
 * Item endpoints keyed by item code. Reads are allowed to callers with read access to any one of
 * "items", "tools" or "warehouse-rules". Creating, quick-creating, updating and deleting also
 * require write access on "items". Every write action fetches a session id with GetSapSessionId
 * and hands it to the repository together with the data. The single-record Get and Put carry the
 * same OptimisticConcurrency attribute on "OITM", with matching Ignoring lists.
 */
namespace ValdaVex.Controllers.RENRIZA.Items
{
    using ValdaVex.Infrastructure.Authorization;
    using ValdaVex.Infrastructure.Filters;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Http;
    using BeasBusiness.Models.Item;
    using BeasBusiness.Models.Permission;
    using BeasBusiness.Services.Repositories.Entities;

    [Route("api/renriza/Items")]
    [Tags("Items")]
    [RequirePermissionAny(AccessLevel.Read, "items", "tools", "warehouse-rules")]
    public class ItemsController : BaseODataController
    {
        private readonly IItemsRepository itemsService;

        public ItemsController(IItemsRepository itemsService)
        {
            this.itemsService = itemsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ItemDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<ItemDto>> Get()
        {
            return Ok(itemsService.Get());
        }

        /// <summary>
        /// The Ignoring list names the item's stock, price and date fields. It matches the list on
        /// Put, so editing one list without the other makes the two endpoints use different
        /// property sets.
        /// </summary>
        [HttpGet("{key}")]
        [OptimisticConcurrency("OITM", Ignoring = new[]
        {
            nameof(ItemDto.AvgPrice),
            nameof(ItemDto.IsCommitted),
            nameof(ItemDto.LastMovementDate),
            nameof(ItemDto.LastPurchaseCurrency),
            nameof(ItemDto.LastPurchasePrice),
            nameof(ItemDto.LastValuatedPrice),
            nameof(ItemDto.LastValuationDate),
            nameof(ItemDto.OnHand),
            nameof(ItemDto.OnOrder),
            nameof(ItemDto.UpdateDate)
        })]
        [ProducesResponseType(typeof(ItemDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<ItemDto>> Get([FromRoute] string key)
        {
            var result = await itemsService.GetByKeyAsync(key);
            // A null lookup result gives a 404 through RENRIZANotFound, with the single item key.
            if (result == null) return RENRIZANotFound("ITEM", key);

            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("items", AccessLevel.Write)]
        [ProducesResponseType(typeof(ItemDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status502BadGateway)]
        public async Task<ActionResult<ItemDto>> Post([FromBody] ItemDto dto)
        {
            // The session id is read before the repository call and is passed through unchanged;
            // this controller does nothing else with it.
            var sapSessionId = GetSapSessionId();
            var created = await itemsService.CreateAsync(dto, sapSessionId);
            // The Location header uses the ItemCode of the created record that the repository
            // returned.
            return CreatedAtAction(nameof(Get), new { key = created.ItemCode }, created);
        }

        [HttpPost("quick")]
        [RequirePermission("items", AccessLevel.Write)]
        [ProducesResponseType(typeof(ItemDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status502BadGateway)]
        public async Task<ActionResult<ItemDto>> PostQuick([FromBody] ItemQuickCreateRequest request)
        {
            var sapSessionId = GetSapSessionId();
            // Both strings are trimmed before the call, so " A100 " arrives as "A100". A null
            // ItemCode or ItemName throws NullReferenceException here, before the repository is
            // reached.
            var created = await itemsService.CreateQuickAsync(request.ItemCode.Trim(), request.ItemName.Trim(), sapSessionId);
            return CreatedAtAction(nameof(Get), new { key = created.ItemCode }, created);
        }

        /// <summary>
        /// Same Ignoring list as the single-record Get above; the two need to stay identical.
        /// </summary>
        [HttpPut("{key}")]
        [RequirePermission("items", AccessLevel.Write)]
        [OptimisticConcurrency("OITM", Ignoring = new[]
        {
            nameof(ItemDto.AvgPrice),
            nameof(ItemDto.IsCommitted),
            nameof(ItemDto.LastMovementDate),
            nameof(ItemDto.LastPurchaseCurrency),
            nameof(ItemDto.LastPurchasePrice),
            nameof(ItemDto.LastValuatedPrice),
            nameof(ItemDto.LastValuationDate),
            nameof(ItemDto.OnHand),
            nameof(ItemDto.OnOrder),
            nameof(ItemDto.UpdateDate)
        })]
        [ProducesResponseType(typeof(ItemDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status502BadGateway)]
        public async Task<ActionResult<ItemDto>> Put([FromRoute] string key, [FromBody] ItemDto dto)
        {
            var sapSessionId = GetSapSessionId();
            // The route key and the body go to UpdateAsync as separate arguments, together with
            // the session id.
            var updated = await itemsService.UpdateAsync(key, dto, sapSessionId);
            return Ok(updated);
        }

        [HttpDelete("{key}")]
        [RequirePermission("items", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status502BadGateway)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            var sapSessionId = GetSapSessionId();
            // 204 is returned whenever DeleteAsync completes without throwing.
            await itemsService.DeleteAsync(key, sapSessionId);
            return NoContent();
        }
    }
}
