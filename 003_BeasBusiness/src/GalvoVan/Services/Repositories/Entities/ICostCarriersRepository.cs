/*
 * Read-only queryable cost carriers, with no lookup or write methods.
 */
using BeasBusiness.Models.CostCarrier;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ICostCarriersRepository
{
  IQueryable<CostCarrierDto> Get();
}
