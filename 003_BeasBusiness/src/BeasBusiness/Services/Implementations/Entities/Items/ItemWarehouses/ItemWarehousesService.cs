/*
 * Exposes item warehouse rows as an untracked query projected to DTOs through the mapper
 * expression, so callers can still filter or page it before it runs in the database.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemWarehouses
{
    public class ItemWarehousesService(BeasDbContext beasContext) : IItemWarehousesRepository
    {
        public IQueryable<global::BeasBusiness.Models.Item.ItemWarehouse.ItemWarehouseDto> Get() => beasContext.ItemWarehouses.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.ItemWarehouse.ItemWarehouseMapper.FromDbToDto);
        private readonly BeasDbContext beasContext = beasContext;
    }
}
