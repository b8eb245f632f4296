/*
 * Manages downtimes of a resource, keyed by resource code and internal number, through CRUD and an
 * operational start and stop pair. Start names a reason and a personnel id and may target a
 * planned downtime number or force a new one; stop closes an open downtime, optionally chosen by
 * internal number.
 */
using BeasBusiness.Models.Resource.ResourceDowntime;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceDowntimesRepository
{
    IQueryable<ResourceDowntimeDto> Get();
    /// <summary>
    /// The internal number tells apart the downtimes of the same resource.
    /// </summary>
    Task<ResourceDowntimeDto> GetByKeyAsync(string resourceCode, int internalNumber);
    Task<ResourceDowntimeDto> CreateAsync(ResourceDowntimeDto dto, string currentUser);
    Task<ResourceDowntimeDto> UpdateAsync(string resourceCode, int internalNumber, ResourceDowntimeDto dto, string currentUser);
    Task DeleteAsync(string resourceCode, int internalNumber);

    /// <summary>
    /// Starts an operational downtime for the resource.
    /// </summary>
    Task<ResourceDowntimeDto> StartAsync(
        string resourceCode, string reasonId, string? reasonInfo, string personnelId,
        int? plannedInternalNumber, bool? forceNew, string currentUser);

    /// <summary>
    /// Terminates an open downtime of the resource.
    /// </summary>
    Task<ResourceDowntimeDto> StopAsync(
        string resourceCode, string personnelEndId, string? reasonInfo, int? internalNumber, string currentUser);
}
