/*
 * Contract for transit times between two resources, keyed by the pair of source and destination
 * resource IDs. It offers queryable reads, create, update and delete, and a separate defaults
 * lookup.
 */
using BeasBusiness.Models.Resource.TransitTime;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ITransitTimesRepository {
    IQueryable<TransitTimeDto> Get();
    /// <summary>
    /// The key is ordered: the source comes first and the destination second, in every keyed
    /// method.
    /// </summary>
    Task<TransitTimeDto> GetByKeyAsync(string sourceResourceId, string destinationResourceId);
    Task<TransitTimeDto> CreateAsync(TransitTimeDto dto, string currentUser);
    Task<TransitTimeDto> UpdateAsync(string sourceResourceId, string destinationResourceId, TransitTimeDto dto, string currentUser);
    Task DeleteAsync(string sourceResourceId, string destinationResourceId);
    Task<TransitTimeDefaultDto> GetTransitTimeDefaultsAsync();
}
