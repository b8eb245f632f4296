using BeasBusiness.Models.Warehouse;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Read contract for warehouses: a composable query, and a lookup by warehouse code.
/// </summary>
public interface IWarehousesRepository {
    IQueryable<WarehouseDto> Get();
    Task<WarehouseDto> GetByKeyAsync(string whsCode);
}
