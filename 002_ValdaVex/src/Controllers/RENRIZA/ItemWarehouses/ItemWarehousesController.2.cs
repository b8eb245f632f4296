/*
 * Serves item-warehouse rows for reading only. One action returns the repository's whole query,
 * and the other narrows that same query to a single item code and warehouse code pair. Any filter
 * or projection the repository's Get applies therefore shows up in both actions.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.ItemWarehouses
{
    /// <summary>
    /// Item Warehouse OData endpoint (read-only).
    /// </summary>
    [Route("api/renriza/ItemWarehouses")]
    [Tags("Item Warehouses")]
    [RequirePermission("items", AccessLevel.View)]
    public class ItemWarehousesController : BaseODataController
    {
        /// <summary>
        /// This repository is injected through the constructor, and its Get query is the only data
        /// source in this controller.
        /// </summary>
        private readonly IItemWarehousesRepository itemWarehousesRepository;

        public ItemWarehousesController(IItemWarehousesRepository itemWarehousesRepository)
        {
            this.itemWarehousesRepository = itemWarehousesRepository;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ItemWarehouseDto>), 200)]
        public ActionResult<IQueryable<ItemWarehouseDto>> Get()
        {
            // The query is returned without being run here. It executes when the response is
            // serialized.
            IQueryable<ItemWarehouseDto> items = itemWarehousesRepository.Get();
            return Ok(items);
        }

        [HttpGet("{keyItemCode}/{keyWhsCode}")]
        [ProducesResponseType(typeof(ItemWarehouseDto), 200)]
        [ProducesResponseType(404)]
        public ActionResult<ItemWarehouseDto> Get([FromRoute] string keyItemCode, [FromRoute] string keyWhsCode)
        {
            IQueryable<ItemWarehouseDto> items = itemWarehousesRepository.Get();
            // Both key parts must match. FirstOrDefault yields null when no row has this pair, for
            // example item A1 with warehouse 02 when only A1 with warehouse 01 exists.
            ItemWarehouseDto? dto = items.AsNoTracking().FirstOrDefault(x => x.ItemCode == keyItemCode && x.WhsCode == keyWhsCode);
            if (dto == null)
            {
                // Both key parts are reported, so the caller sees the exact pair that was missing.
                return RENRIZANotFound("Item Warehouse", ("ItemCode", keyItemCode), ("WhsCode", keyWhsCode));
            }
            return Ok(dto);
        }
    }
}
