using GalvoVan.Models.Warehouse.WarehouseRule;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Read-only query source of warehouse rules.
/// </summary>
public interface IWarehouseRulesRepository {
    IQueryable<WarehouseRuleDto> Get();
}
