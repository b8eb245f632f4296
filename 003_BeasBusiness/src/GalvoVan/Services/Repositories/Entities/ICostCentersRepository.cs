/*
 * Read-only queryable cost centers, with no lookup or write methods.
 */
using BeasBusiness.Models.CostCenter;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ICostCentersRepository
{
  IQueryable<CostCenterDto> Get();
}
