/*
 * Read-only endpoints for records that pair an item with a warehouse. One returns the repository's
 * query as is. The other filters that same query by item code and warehouse code inside the
 * controller, using EF Core's AsNoTracking and FirstOrDefault. That lookup runs synchronously
 * during the request rather than through an async repository method.
 */
namespace ValdaVex.Controllers.RENRIZA.ItemWarehouses
{
    using ValdaVex.Infrastructure.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Http;
    using BeasBusiness.Models.Item.ItemWarehouse;
    using BeasBusiness.Models.Permission;
    using BeasBusiness.Services.Repositories.Entities;
    using Microsoft.EntityFrameworkCore;
    using global::System.Linq;

    [Route("api/renriza/ItemWarehouses")]
    [Tags("Item Warehouses")]
    [RequirePermission("items", AccessLevel.Read)]
    public class ItemWarehousesController : BaseODataController
    {
        private readonly IItemWarehousesRepository itemWarehousesRepository;

        public ItemWarehousesController(IItemWarehousesRepository itemWarehousesRepository)
        {
            this.itemWarehousesRepository = itemWarehousesRepository;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ItemWarehouseDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<ItemWarehouseDto>> Get()
        {
            return Ok(itemWarehousesRepository.Get());
        }

        [HttpGet("{keyItemCode}/{keyWhsCode}")]
        [ProducesResponseType(typeof(ItemWarehouseDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public ActionResult<ItemWarehouseDto> Get(
            [FromRoute] string keyItemCode,
            [FromRoute] string keyWhsCode)
        {
            var query = itemWarehousesRepository.Get();

            // AsNoTracking keeps EF Core from tracking the entity it reads. FirstOrDefault
            // executes the query here and returns null when no row matches both codes.
            var result = query.AsNoTracking().FirstOrDefault(x => x.ItemCode == keyItemCode && x.WhsCode == keyWhsCode);
            // The null case becomes a 404 built from the entity tag and both codes.
            if (result == null) return RENRIZANotFound("ITEM_WAREHOUSE", keyItemCode, keyWhsCode);

            return Ok(result);
        }
    }
}
