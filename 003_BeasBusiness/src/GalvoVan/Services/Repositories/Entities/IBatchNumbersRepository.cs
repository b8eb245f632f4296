/*
 * Read-only queryable batch numbers, with no lookup or write methods.
 */
using BeasBusiness.Models.BatchNumber;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBatchNumbersRepository
{
  IQueryable<BatchNumberDto> Get();
}
