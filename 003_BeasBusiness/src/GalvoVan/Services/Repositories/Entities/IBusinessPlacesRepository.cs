/*
 * Read-only queryable business places, with no lookup or write methods.
 */
using BeasBusiness.Models.BusinessPlace;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBusinessPlacesRepository
{
  IQueryable<BusinessPlaceDto> Get();
}
