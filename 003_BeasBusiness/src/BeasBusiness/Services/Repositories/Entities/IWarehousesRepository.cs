using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.Warehouse;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>Repository for Warehouses.</summary>
    public interface IWarehousesRepository
    {
        /// <summary>
        /// A composable query over warehouses.
        /// </summary>
        IQueryable<WarehouseDto> Get();

        /// <summary>
        /// Null when the warehouse code does not exist.
        /// </summary>
        Task<WarehouseDto?> GetByKeyAsync(string whsCode);

        /// <summary>
        /// Lists the G/L accounts of a warehouse.
        /// </summary>
        Task<IReadOnlyList<GlAccountDto>> GetAccountsAsync(string whsCode);
    }
}
