/*
 * Reads warehouses by their code using the shared Get() query of warehouse DTOs, and keeps the
 * database context that the class's query members use.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Providers.Queries;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Others.Warehouses;
using BeasBusiness.Mappings.Entities.Warehouse;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Warehouses
{
    public partial class WarehousesService : IWarehousesRepository
    {
        private readonly BeasDbContext beasContext;

        public WarehousesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Filters the Get() projection by exact WhsCode match and returns the first warehouse
        /// found, or null when no warehouse has that code.
        /// </summary>
        public Task<WarehouseDto?> GetByKeyAsync(string whsCode) => Get().FirstOrDefaultAsync(warehouse => warehouse.WhsCode == whsCode);
    }
}
