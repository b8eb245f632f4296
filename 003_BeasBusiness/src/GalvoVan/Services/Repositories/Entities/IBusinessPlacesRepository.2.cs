using GalvoVan.Models.BusinessPlace;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Repository for business places (<c>A_Betriebsstaetten</c>).
/// </summary>
public interface IBusinessPlacesRepository
{
    /// <summary>
    /// Query only, with no write members.
    /// </summary>
    IQueryable<BusinessPlaceDto> Get();
}
