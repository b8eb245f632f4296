/*
 * Manages resources by code: CRUD, capacity recalculation from a start date for one or many codes,
 * per-resource dispatch, usage and change-log lists, and global status, cost, scheduling and
 * operational settings.
 */
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Resource;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourcesRepository
{
    IQueryable<ResourceDto> Get();
    Task<ResourceDto> GetByKeyAsync(string code);
    Task<ResourceDto> CreateAsync(ResourceDto dto, string currentUser);
    Task<ResourceDto> UpdateAsync(string code, ResourceDto dto, string currentUser);
    Task DeleteAsync(string code);
    Task RecalcCapacityAsync(string code, DateTime fromDate, string currentUser);
    /// <summary>
    /// Bulk form of RecalcCapacityAsync, applying the same fromDate and user to every listed code.
    /// </summary>
    Task RecalcCapacityBulkAsync(IReadOnlyList<string> codes, DateTime fromDate, string currentUser);
    Task<List<ResourceDispatchDto>> GetDispatchesAsync(string code);
    Task<List<ResourceUsageEntryDto>> GetUsageAsync(string code);
    Task<List<ChangeLogEntryDto>> GetChangeLogAsync(string code);
    /// <summary>
    /// These parameterless reads return settings that are not tied to one resource.
    /// </summary>
    Task<List<ResourceStatusDto>> GetStatusesAsync();
    Task<ResourceCostSetupDto> GetCostSetupAsync();
    Task<List<ResourceSchedulingDto>> GetSchedulingAsync();
    Task<List<ResourceOperationalDto>> GetOperationalAsync();

    /// <summary>
    /// Planungszeitraum in Tagen.
    /// </summary>
    Task<int> GetSchedulingPeriodDaysAsync();

    /// <summary>
    /// Updates the cost elements of this work center. Returns a count.
    /// </summary>
    Task<int> UpdateCostElementsAsync(string code, string mode, string currentUser);
}
