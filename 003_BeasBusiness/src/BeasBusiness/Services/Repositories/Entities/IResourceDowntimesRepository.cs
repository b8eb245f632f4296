using BeasBusiness.Models.Resource.ResourceDowntime;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Downtimes are keyed by resource code plus an internal number unique within that resource.
/// </summary>
public interface IResourceDowntimesRepository
{
    IQueryable<ResourceDowntimeDto> Get();
    Task<ResourceDowntimeDto?> GetByKeyAsync(string resourceCode, int internalNumber);
    Task<ResourceDowntimeDto> CreateAsync(ResourceDowntimeDto dto, string currentUser);
    Task<ResourceDowntimeDto> UpdateAsync(string resourceCode, int internalNumber, ResourceDowntimeDto dto, string currentUser);
    /// <summary>
    /// Deletion takes no acting user, unlike start and stop.
    /// </summary>
    Task DeleteAsync(string resourceCode, int internalNumber);

    /// <summary>Starts an unplanned downtime: creates a new row or upgrades a planned downtime.</summary>
    Task<ResourceDowntimeDto> StartAsync(string resourceCode, string? reasonId, string? reasonInfo, string? personnelId, int? plannedInternalNumber, bool? forceNew, string currentUser, string? resourceType = null);

    /// <summary>Stops downtime. Target row via internalNumber or, as fallback, via reasonInfo match.</summary>
    Task<ResourceDowntimeDto> StopAsync(string resourceCode, string? personnelEndId, string? reasonInfo, int? internalNumber, string currentUser, string? resourceType = null);
}
