/*
 * Declares create, read, update and delete access to maintenance statuses keyed by a string
 * statusId. GetByKeyAsync may yield null, and create and update receive the acting user.
 */
using BeasBusiness.Models.Maintenance.MaintenanceStatus;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMaintenanceStatusesRepository
{
    IQueryable<MaintenanceStatusDto> Get();
    Task<MaintenanceStatusDto?> GetByKeyAsync(string statusId);
    Task<MaintenanceStatusDto> CreateAsync(MaintenanceStatusDto dto, string currentUser);
    Task<MaintenanceStatusDto> UpdateAsync(string statusId, MaintenanceStatusDto dto, string currentUser);
    Task DeleteAsync(string statusId);
}
