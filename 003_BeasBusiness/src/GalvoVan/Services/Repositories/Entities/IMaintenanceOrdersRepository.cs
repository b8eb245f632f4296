using BeasBusiness.Models.Resource.MaintenanceOrder;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for maintenance orders (<c>RES_EXTENSION</c> + <c>RES_RES_EXTENSION</c>,
/// only <c>MAINT_NO IS NOT NULL</c>).
/// </summary>
public interface IMaintenanceOrdersRepository
{
    /// <summary>
    /// Only returns rows where MAINT_NO is set; extension rows without a maintenance number never
    /// appear.
    /// </summary>
    IQueryable<MaintenanceOrderDto> Get();

    /// <summary>
    /// Three-part key: maintenance number, plan and DocEntry. All three are needed, because one
    /// plan can have several orders.
    /// </summary>
    Task<MaintenanceOrderDto?> GetByKeyAsync(int maintenanceNumber, string planId, int docEntry);

    /// <summary>
    /// Creates a new maintenance order. Checks for an existing order for the same resource and schedule; if
    /// one exists, it is either blocked (<c>AllowMultipleRows=1</c>) or older rows are closed.
    /// </summary>
    Task<MaintenanceOrderDto> CreateAsync(MaintenanceOrderDto dto, string currentUser);

    /// <summary>
    /// Returns null when the key does not match; the duplicate check in CreateAsync is not repeated
    /// here.
    /// </summary>
    Task<MaintenanceOrderDto?> UpdateAsync(int maintenanceNumber, string planId, int docEntry,
        MaintenanceOrderDto dto, string currentUser);

    /// <summary>
    /// Takes no user argument, so no change user is recorded for a delete.
    /// </summary>
    Task DeleteAsync(int maintenanceNumber, string planId, int docEntry);
}
