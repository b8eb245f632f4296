using BeasBusiness.Models.BusinessPlace;

namespace BeasBusiness.Services.Repositories.Entities;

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
