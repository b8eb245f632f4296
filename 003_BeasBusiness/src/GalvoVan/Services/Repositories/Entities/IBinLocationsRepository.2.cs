using BeasBusiness.Models.BinLocation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for bin locations (<c>A_Lagerplaetze</c>).
/// </summary>
public interface IBinLocationsRepository
{
    /// <summary>
    /// Query only, so bin locations are read-only through this interface.
    /// </summary>
    IQueryable<BinLocationDto> Get();
}
