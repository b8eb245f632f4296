using BeasBusiness.Models.Item.ItemWarehouse;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for <c>ITEM_WH_ROLES</c> – warehouses assigned to an item.
/// The <c>ItemCode</c> is an FK in the entity, but not a navigation property →
/// filter the set per item via a controller query.
/// </summary>
public interface IItemWarehousesRepository
{
    /// <summary>
    /// Returns warehouse rows for every item; callers must filter by ItemCode, since there is no
    /// navigation from the item.
    /// </summary>
    IQueryable<ItemWarehouseDto> Get();
}
