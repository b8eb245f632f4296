/*
 * Declares data access for maintenance plans, keyed by a maintenance number plus a plan id. Reads
 * return DTOs, and every write except DeleteAsync takes the acting user.
 */
using BeasBusiness.Models.Maintenance.MaintenancePlan;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMaintenancePlansRepository
{
    IQueryable<MaintenancePlanDto> Get();
    Task<MaintenancePlanDto?> GetByKeyAsync(int maintenanceNumber, string planId);
    Task<MaintenancePlanDto> CreateAsync(MaintenancePlanDto dto, string currentUser);
    Task<MaintenancePlanDto> UpdateAsync(int maintenanceNumber, string planId, MaintenancePlanDto dto, string currentUser);
    Task DeleteAsync(int maintenanceNumber, string planId);

    /// <summary>
    /// Works across two maintenance numbers, source then target, rather than on a single plan key,
    /// and yields an integer result.
    /// </summary>
    Task<int> CopyAsync(int sourceMaintenanceNumber, int targetMaintenanceNumber, string currentUser);

    Task<MaintenancePlanCountersDto> GetCountersAsync(int maintenanceNumber, string planId);

    /// <summary>
    /// Takes a request DTO next to the plan key and returns its own result DTO type.
    /// </summary>
    Task<MaintenancePlanScheduleResultDto> ScheduleOrdersAsync(int maintenanceNumber, string planId, MaintenancePlanScheduleRequestDto request, string currentUser);
}
