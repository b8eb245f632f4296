using BeasBusiness.Models.Resource.TransitTime;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Transit times are keyed by the ordered pair of source and destination resource, so A to B and B
/// to A are separate rows.
/// </summary>
public interface ITransitTimesRepository
{
    IQueryable<TransitTimeDto> Get();
    Task<TransitTimeDto?> GetByKeyAsync(string sourceResourceId, string destinationResourceId);
    Task<TransitTimeDto> CreateAsync(TransitTimeDto dto, string currentUser);
    Task<TransitTimeDto> UpdateAsync(string sourceResourceId, string destinationResourceId, TransitTimeDto dto, string currentUser);
    /// <summary>
    /// Both ids must be given in the same order as when created.
    /// </summary>
    Task DeleteAsync(string sourceResourceId, string destinationResourceId);

    /// <summary>
    /// Loads the new-entry defaults: per-type average transit time (source
    /// and destination = transfer type) plus the minimum/maximum transit
    /// time of the instance.
    /// </summary>
    Task<TransitTimeDefaultDto> GetTransitTimeDefaultsAsync();
}
