using BeasBusiness.Models.Warehouse.WarehouseRule;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Read-only contract that exposes warehouse rules as a composable query.
/// </summary>
public interface IWarehouseRulesRepository {
    IQueryable<WarehouseRuleDto> Get();
}
