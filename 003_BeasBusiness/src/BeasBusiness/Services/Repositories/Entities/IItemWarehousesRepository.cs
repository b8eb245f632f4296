/*
 * Exposes item warehouse records only as a composable query, with no writes.
 */
using BeasBusiness.Models.Item.ItemWarehouse;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemWarehousesRepository
    {
        IQueryable<ItemWarehouseDto> Get();
    }
}
