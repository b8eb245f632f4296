/*
 * Declares data access for maintenance statuses keyed by a string status id: a queryable read, a
 * key lookup, and create, update and delete.
 */
using BeasBusiness.Models.Maintenance.MaintenanceStatus;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMaintenanceStatusesRepository
{
    IQueryable<MaintenanceStatusDto> Get();

    Task<MaintenanceStatusDto?> GetByKeyAsync(string statusId);

    Task<MaintenanceStatusDto> CreateAsync(MaintenanceStatusDto dto, string currentUser);

    Task<MaintenanceStatusDto?> UpdateAsync(string statusId, MaintenanceStatusDto dto, string currentUser);

    /// <summary>
    /// Delete takes only the key, without the acting user.
    /// </summary>
    Task DeleteAsync(string statusId);
}
