/*
 * Read-only queryable bin locations, with no lookup or write methods.
 */
using BeasBusiness.Models.BinLocation;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBinLocationsRepository
{
  IQueryable<BinLocationDto> Get();
}
