using BeasBusiness.Models.Location;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository interface for storage locations.
/// All data operations on locations (number ranges, default location)
/// are encapsulated behind this interface, so the business logic is independent of SAP Service Layer.
/// </summary>
public interface ILocationsRepository
{
    /// <summary>
    /// Read-only projection; this interface exposes no write operations for locations.
    /// </summary>
    IQueryable<LocationDto> Get();
}
