/*
 * Implements the warehouse rules repository contract. The constructor stores the injected database
 * context, and this class body declares no further members of its own.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Providers.Queries;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Others.Common;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Warehouses.WarehouseRules
{
    public class WarehouseRulesService : IWarehouseRulesRepository
    {
        private readonly BeasDbContext beasContext;

        public WarehouseRulesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
