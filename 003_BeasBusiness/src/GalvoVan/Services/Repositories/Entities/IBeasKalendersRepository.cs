/*
 * Read-only queryable calendar entries, with no lookup or write methods.
 */
using BeasBusiness.Models.BeasKalender;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBeasKalendersRepository
{
  IQueryable<BeasKalenderDto> Get();
}
